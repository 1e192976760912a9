/*
 * Reacts to a change of the trace selection on a background thread. It stores the new selection
 * and writes a status line with its line range and time span. When exactly one frame is selected,
 * it shows that frame's hex bytes and decodes it into the frame-info model. Decoding runs in
 * Select, which works through UserSelectedItem in a loop. IsUserSelectedItemProcessing keeps a new
 * loop from starting while one is still running.
 */
using System;
using System.Collections;
using System.Threading;
using ZWave;
using ZWave.Enums;
using ZWave.Xml.Application;
using ZWave.ZnifferApplication;
using ZWaveZniffer.Interfaces;
using Utils;
using System.Collections.Generic;
using System.Linq;

namespace ZWaveZniffer
{
    /// <summary>
    /// ONSELECT command
    /// </summary>
    public class OnSelectedItemsChangedCommand: CommandBaseEx
    {
        /// <summary>
        /// This trace model is shared with the other trace commands, which read SelectedItem and
        /// the filter from it.
        /// </summary>
        Interfaces.ITraceModel CurrentTraceModel;

        public OnSelectedItemsChangedCommand(Interfaces.IZnifferService znifferService, Interfaces.ITraceModel traceModel)
            : base(znifferService)
        {
            UseBackgroundThread = true;
            CurrentTraceModel = traceModel;
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            // The lock serializes background runs of this instance, so two selection changes never
            // update the model fields at the same time.
            lock (this)
            {
                CurrentTraceModel.SelectedItems = null;
                CurrentTraceModel.SelectedItems = (IList)parameter;
                // The line/time summary is built for every selection, before the single-item
                // branch.
                OnSelectedItemsChanged();

                // сейчас работает только в одном режиме: если selected == 1 - показывает детальную информацию!!
                if (CurrentTraceModel.SelectedItems.Count == 1)
                {
                    // With a single frame selected, any temporary highlight is cleared first.
                    CurrentTraceModel.HighlightSpecificFrameTmp(null);
                    // An element that is not an IntRef leaves the selection stored but shows no
                    // detail.
                    var newSelectedItem = CurrentTraceModel.SelectedItems[0] as IntRef;
                    if (newSelectedItem != null)
                    {
                        CurrentTraceModel.UserSelectedItem = newSelectedItem;
                        // UserSelectedItem is the pending item that Select takes and clears.
                        // SelectedItem keeps the user's choice for the other commands.
                        CurrentTraceModel.SelectedItem = CurrentTraceModel.UserSelectedItem;
                        OnSelectedItemChanged();
                        if (CurrentTraceModel.ZnifferFrames?.Count > 0)
                            ZnifferModel.ApplicationSO.IsAutoScroll = CurrentTraceModel.SelectedItem == CurrentTraceModel.ZnifferFrames.Last();
                        if (!CurrentTraceModel.IsUserSelectedItemProcessing)
                        {
                            // The flag is set before Select runs, and Select clears it when its
                            // loop ends.
                            CurrentTraceModel.IsUserSelectedItemProcessing = true;
                            Select();
                        }
                    }
                }
                else
                {
                    // With zero or several frames selected, there is no single frame, so the hex
                    // text is emptied and the highlight sequence number becomes -1.
                    CurrentTraceModel.SelectedItem = null;
                    OnSelectedItemChanged();
                }
            }
        }

        /// <summary>
        /// Обрабатывает изменения 'одного' выделенного элемента
        /// </summary>
        void OnSelectedItemChanged()
        {
            // For a selected reference that resolves to a data item, shows its buffer as hex and
            // hands its sequence number to the highlight model. A reference with no item leaves
            // both values unchanged.
            if (CurrentTraceModel.SelectedItem != null)
            {
                var item = ZnifferService.InnerZnifferFrames.GetItem(CurrentTraceModel.SelectedItem);
                if (item != null)
                {
                    ZnifferService.ZnifferModel.ApplicationSO.TextHex = Utils.Tools.GetHex(item.DataBuffer);
                    CurrentTraceModel.HighlightModel.SequenceNumber = item.SequenceNumber;
                }
            }
            else
            {
                CurrentTraceModel.HighlightModel.SequenceNumber = -1;
                ZnifferService.ZnifferModel.ApplicationSO.TextHex = "";
            }
        }

        void OnSelectedItemsChanged()
        {
            ZnifferService.ZnifferModel.ApplicationSO.SelectedInfo = "";
            TimeSpan timeSpan = new TimeSpan();
            if(CurrentTraceModel.SelectedItems != null)
            {
                var items = CurrentTraceModel.SelectedItems;
                // These are sentinels: any value below int.MaxValue replaces the minimum, and any
                // value above 0 replaces the maximum. If every value is 0, the maximum stays the
                // sentinel, but equal values take the single-line branch anyway.
                IntRef minSelectedItem = new IntRef(int.MaxValue);
                IntRef maxSelectedItem = new IntRef(0);
                if (items != null && items.Count > 0)
                {
                    // Every element must be an IntRef, because foreach casts each one.
                    foreach (IntRef item in items)
                    {
                        if (minSelectedItem.Value > item.Value)
                            minSelectedItem = item;
                        if (maxSelectedItem.Value < item.Value)
                            maxSelectedItem = item;
                    }
                    var firstDataItemFiltered = ZnifferService.InnerZnifferFrames.GetItem(minSelectedItem);
                    if(firstDataItemFiltered != null)
                    {
                        // A single index falls through to the single-line form.
                        if(maxSelectedItem.Value > minSelectedItem.Value)
                        {
                            var lastDataItemFiltered = ZnifferService.InnerZnifferFrames.GetItem(maxSelectedItem);
                            timeSpan = lastDataItemFiltered.CreatedAt - firstDataItemFiltered.CreatedAt;
                            ZnifferService.ZnifferModel.ApplicationSO.SelectedInfo = string.Format("Ln {0}-{1} ({2}), {3} ms", firstDataItemFiltered.LineNo, lastDataItemFiltered.LineNo, items.Count, (int)timeSpan.TotalMilliseconds);
                        }
                        else
                            ZnifferService.ZnifferModel.ApplicationSO.SelectedInfo = string.Format("Ln {0}", firstDataItemFiltered.LineNo);
                    }
                }
            }
        }

        /// <summary>
        /// Decodes pending items into FrameInfoModel until UserSelectedItem is null. Each pass
        /// resets the model, then takes and clears the pending item, so an item set meanwhile gets
        /// another pass. Only the last decoded frame remains shown.
        /// </summary>
        void Select()
        {
            while (CurrentTraceModel.UserSelectedItem != null)
            {
                ZnifferModel.FrameInfoModel.Reset();
                var userSelectedItem = CurrentTraceModel.UserSelectedItem;
                CurrentTraceModel.UserSelectedItem = null;
                var dataItem = ZnifferService.InnerZnifferFrames.GetItem(userSelectedItem);
                if (dataItem != null)
                {
                    // For multicast and bridge frames, the header is parsed when a buffer exists.
                    // Every payload except the last is decoded and its first command class (or
                    // null) is kept. The last payload is decoded in full. With 3 payloads, indexes
                    // 0 and 1 become CommandClassOriObjects and index 2 becomes
                    // CommandClassObjects.
                    if ((dataItem.ApiType == ApiTypes.ApplicationCommandHandlerMulticast) || (dataItem.ApiType == ApiTypes.ApplicationCommandHandlerBridge))
                    {
                        var frameInfo = ZnifferModel.FrameInfoModel;
                        frameInfo.DataItem = dataItem;
                        if (dataItem.DataBuffer != null)
                            dataItem.HeaderObject = ZnifferService.HeaderObjectNeeded(dataItem);
                        if (dataItem.CarryPayload.Count > 1)
                        {
                            List<CommandClassValue> l = new List<CommandClassValue>();
                            for (int i = 0; i < dataItem.CarryPayload.Count - 1; i++)
                                l.Add(ZnifferService.CommandClassesNeeded(dataItem.CarryPayload[i]).FirstOrDefault());
                            frameInfo.CommandClassOriObjects = l.ToArray();
                        }
                        if (dataItem.LastPayload != null)
                            frameInfo.CommandClassObjects = ZnifferService.CommandClassesNeeded(dataItem.LastPayload);
                        ZnifferService.UpdateFrameInfo(frameInfo);
                    }
                    else if (dataItem.ApiType == ApiTypes.ApplicationCommandHandler)
                    {
                        // ApplicationCommandHandler frames are shown as decoded text fields rather
                        // than command classes, and an empty buffer shows nothing new.
                        if (dataItem.DataBuffer != null && dataItem.DataBuffer.Length > 0)
                        {
                            var frameInfo = ZnifferModel.FrameInfoModel;
                            frameInfo.DataItem = dataItem;
                            frameInfo.IsDecrypted = true;
                            frameInfo.HasEncryptedContent = true;
                            frameInfo.DecryptedInfoCaption = "";
                            var l = new List<StringFamilyTree>();
                            // An unknown header type shows the whole buffer as ASCII text with an
                            // empty caption.
                            if (dataItem.HeaderType == HeaderStore.H_OTHER_UNKNOWN)
                                l.Add(new StringFamilyTree { Value = System.Text.Encoding.ASCII.GetString(dataItem.DataBuffer) });
                            else
                            {
                                // A buffer of 4 or fewer bytes gives an empty field list and an
                                // empty caption.
                                if (dataItem.DataBuffer.Length > 4)
                                {
                                    string caption;
                                    // When byte 1 is zero and there are more than 5 bytes, the
                                    // programmer layout is used, with fields shifted one byte
                                    // right. Data starts at byte 5 and drops the final byte, so an
                                    // 8-byte buffer gives bytes 5 and 6. Otherwise data starts at
                                    // byte 4, so an 8-byte buffer gives bytes 4 to 6. A 5-byte
                                    // buffer with zero at byte 1 still takes the second layout.
                                    if (dataItem.DataBuffer[1] == 0 && dataItem.DataBuffer.Length > 5)
                                    {
                                        caption = ((ProgrammerCommandTypes)dataItem.DataBuffer[4]).ToString() + " (Programmer)";
                                        l.Add(new StringFamilyTree { Name = "Length", Value = dataItem.DataBuffer[2].GetHex() });
                                        l.Add(new StringFamilyTree { Name = "Type", Value = dataItem.DataBuffer[3].GetHex() });
                                        l.Add(new StringFamilyTree { Name = "Cmd", Value = dataItem.DataBuffer[4].GetHex() });
                                        l.Add(new StringFamilyTree { Name = "Data", Value = dataItem.DataBuffer.Skip(5).Take(dataItem.DataBuffer.Length - 6).GetHex(true) });
                                    }
                                    else
                                    {
                                        caption = ((CommandTypes)dataItem.DataBuffer[3]).ToString();
                                        l.Add(new StringFamilyTree { Name = "Length", Value = dataItem.DataBuffer[1].GetHex() });
                                        l.Add(new StringFamilyTree { Name = "Type", Value = dataItem.DataBuffer[2].GetHex() });
                                        l.Add(new StringFamilyTree { Name = "Cmd", Value = dataItem.DataBuffer[3].GetHex() });
                                        l.Add(new StringFamilyTree { Name = "Data", Value = dataItem.DataBuffer.Skip(4).Take(dataItem.DataBuffer.Length - 5).GetHex(true) });
                                    }
                                    frameInfo.DecryptedInfoCaption = caption;
                                }
                            }
                            frameInfo.DecryptedInfo = l.ToArray();
                            ZnifferService.UpdateFrameInfo(frameInfo);
                        }
                    }
                    else if (dataItem.ApiType == ApiTypes.ReceiveData)
                    {
                        // ReceiveData frames show the whole buffer as one ASCII value with an
                        // empty caption.
                        if (dataItem.DataBuffer != null && dataItem.DataBuffer.Length > 0)
                        {
                            var frameInfo = ZnifferModel.FrameInfoModel;
                            frameInfo.DataItem = dataItem;
                            frameInfo.IsDecrypted = true;
                            frameInfo.HasEncryptedContent = true;
                            var l = new List<StringFamilyTree>();
                            l.Add(new StringFamilyTree { Value = System.Text.Encoding.ASCII.GetString(dataItem.DataBuffer) });
                            frameInfo.DecryptedInfo = l.ToArray();
                            frameInfo.DecryptedInfoCaption = "";
                            ZnifferService.UpdateFrameInfo(frameInfo);
                        }
                    }
                    else
                    {
                        // Every other API type is shown the same way as ReceiveData.
                        if (dataItem.DataBuffer != null && dataItem.DataBuffer.Length > 0)
                        {
                            var frameInfo = ZnifferModel.FrameInfoModel;
                            frameInfo.DataItem = dataItem;
                            frameInfo.IsDecrypted = true;
                            frameInfo.HasEncryptedContent = true;
                            var l = new List<StringFamilyTree>();
                            l.Add(new StringFamilyTree { Value = System.Text.Encoding.ASCII.GetString(dataItem.DataBuffer) });
                            frameInfo.DecryptedInfo = l.ToArray();
                            frameInfo.DecryptedInfoCaption = "";
                            ZnifferService.UpdateFrameInfo(frameInfo);
                        }
                    }
                }
            }
            // The flag is cleared only after the loop ends, so the next selection can start Select
            // again.
            CurrentTraceModel.IsUserSelectedItemProcessing = false;

        }

        protected override bool CanCancelInner(object parameter) { return true; }
    }
}

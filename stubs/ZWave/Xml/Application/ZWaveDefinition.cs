// Stand-in for the outside ZWave library: command class definitions (ZWave_cmd_classes.xml) and payload decoding.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ZWave.Xml.FrameHeader;

namespace ZWave.Xml.Application
{
    /// <summary>
    /// Schema: &lt;ZWave&gt; with &lt;CommandClass Key Name&gt; elements holding &lt;Command Key Name&gt;,
    /// each with &lt;Param Name Size Format/&gt; fields in payload order (Size "*" takes what the fields
    /// after it leave; a Command's Mask picks the bits of the command byte that name it).
    /// Numbers may be decimal or 0x-hex.
    /// </summary>
    public class ZWaveDefinition
    {
        public List<CommandClass> CommandClasses { get; } = new List<CommandClass>();

        public static ZWaveDefinition Load(string path)
        {
            var definition = new ZWaveDefinition();
            foreach (var cc in XDocument.Load(path).Root.Elements("CommandClass"))
            {
                var commandClass = new CommandClass { KeyId = (byte)FrameDefinition.Num(cc, "Key"), Name = (string)cc.Attribute("Name") };
                foreach (var c in cc.Elements("Command"))
                {
                    var command = new Command { KeyId = (byte)FrameDefinition.Num(c, "Key"), Mask = (byte)FrameDefinition.Num(c, "Mask", 0xFF), Name = (string)c.Attribute("Name") };
                    foreach (var p in c.Elements("Param"))
                    {
                        var size = (string)p.Attribute("Size");
                        command.Param.Add(new Param
                        {
                            Name = (string)p.Attribute("Name"),
                            Size = size == "*" ? -1 : (int)FrameDefinition.Num(p, "Size", 1),
                            Format = (string)p.Attribute("Format")
                        });
                    }
                    commandClass.Command.Add(command);
                }
                definition.CommandClasses.Add(commandClass);
            }
            return definition;
        }

        /// <summary>
        /// Decodes a payload (command class byte, command byte, parameters). Answers false, with the
        /// raw payload in an undefined value, when the command class or command is not defined.
        /// </summary>
        public bool ParseApplicationObject(byte[] payload, out CommandClassValue[] result)
        {
            var value = new CommandClassValue();
            result = new[] { value };
            if (payload == null || payload.Length == 0)
            {
                return false;
            }
            value.CommandClass = CommandClasses.FirstOrDefault(x => x.KeyId == payload[0]);
            if (value.CommandClass == null || payload.Length < 2)
            {
                return false;
            }
            value.Command = value.CommandClass.Command.FirstOrDefault(x => x.KeyId == (payload[1] & x.Mask));
            if (value.Command == null)
            {
                return false;
            }
            var index = 2;
            var parameters = value.Command.Param;
            for (int i = 0; i < parameters.Count; i++)
            {
                var p = parameters[i];
                var size = p.Size < 0 ? payload.Length - index - parameters.Skip(i + 1).Sum(x => x.Size) : System.Math.Min(p.Size, payload.Length - index);
                if (size < 0)
                {
                    break;
                }
                var pv = new ParamValue(p.Name, p.Format, payload.Skip(index).Take(size).ToArray());
                pv.TextValue = pv.FormatText();
                value.ParamValues.Add(pv);
                index += size;
            }
            return true;
        }
    }

    public class CommandClass
    {
        public byte KeyId { get; set; }
        public string Name { get; set; }
        public List<Command> Command { get; } = new List<Command>();
    }

    public class Command
    {
        public byte KeyId { get; set; }
        /// <summary>Bits of the command byte that name the command (the others carry a parameter).</summary>
        public byte Mask { get; set; }
        public string Name { get; set; }
        public List<Param> Param { get; } = new List<Param>();
    }

    public class Param
    {
        public string Name { get; set; }
        /// <summary>Bytes; -1 takes what the parameters after it leave.</summary>
        public int Size { get; set; }
        public string Format { get; set; }
    }

    /// <summary>A decoded payload: its command class and command (null when undefined) and parameters.</summary>
    public class CommandClassValue
    {
        public CommandClass CommandClass { get; set; }
        public Command Command { get; set; }
        public List<ParamValue> ParamValues { get; } = new List<ParamValue>();

        public override string ToString()
        {
            return CommandClass == null ? "Unknown" : CommandClass.Name + (Command == null ? "" : "." + Command.Name);
        }
    }
}

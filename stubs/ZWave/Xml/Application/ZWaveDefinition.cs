// Stand-in for the outside ZWave library: command class definitions (ZWave_cmd_classes.xml) and payload decoding.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ZWave.Xml.FrameHeader;

namespace ZWave.Xml.Application
{
    /// <summary>
    /// Schema: &lt;ZWave&gt; with &lt;CommandClass Key Name&gt; elements holding &lt;Command Key Name&gt;,
    /// each with &lt;Param&gt; fields in payload order, read as FrameDefinition.xml's header fields
    /// (Header.Parse); a Command's Mask picks the bits of the command byte that name it.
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
                        command.Param.Add(HeaderParam.FromXml(p));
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
            value.ParamValues.AddRange(Header.Parse(value.Command.Param, payload, 2));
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
        public List<HeaderParam> Param { get; } = new List<HeaderParam>();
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

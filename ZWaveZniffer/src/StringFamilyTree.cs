/*
 * A named string value with child nodes, forming a simple tree.
 */
namespace ZWaveZniffer
{
public class StringFamilyTree
{
    public string Name { get; set; }
    public string Value { get; set; }
    public StringFamilyTree[] Children { get; set; }
}
}

// Stand-in of the contract tool that report type 9 launches: the real tool makes a PDF, this one writes text.
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

if (args.Length != 3)
{
    Console.Error.WriteLine("usage: pdf <user json file> <template file> <contract json file>");
    return 2;
}

var values = new Dictionary<string, string>();
foreach (string file in new[] { args[0], args[2] })
{
    using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file, Encoding.UTF8));
    foreach (JsonProperty p in doc.RootElement.EnumerateObject())
        values[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
}

string text = File.ReadAllText(args[1], Encoding.UTF8);
// One pass, longer names first, so an inserted value is never searched again.
string names = string.Join("|", values.Keys.OrderByDescending(k => k.Length).Select(Regex.Escape));
text = Regex.Replace(text, @"\b(?:" + names + @")\b", m => values[m.Value]);

string output = Path.GetFullPath(Path.ChangeExtension(args[2], ".txt"));
File.WriteAllText(output, text, new UTF8Encoding(false));
Console.WriteLine(output);
return 0;

/*
 * Shape of one JSON input line: a command name plus string arguments.
 */
using System.Text.Json.Serialization;

namespace GallaVan;

public class CmdAndArgs
{
    [JsonPropertyName("cmd")]
    public string Cmd { get; set; }

    [JsonPropertyName("args")]
    public string[] Args { get; set; }
}

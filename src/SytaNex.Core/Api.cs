using System.Buffers;
using System.Text.Json;

namespace SytaNex;

/// <summary>Account settings on the station's site: each change is written as JSON and sent as a PATCH.</summary>
public partial class Api
{
    private readonly ArrayBufferWriter<byte> _writeBuffer = new();

    private Resource Client { get; }

    public Api(HttpClient http)
    {
        http.BaseAddress ??= SytaNexClient.LiveSite;
        Client = new Resource(http);
    }

    /// <summary>Starts a change to api/v1/<paramref name="section"/>, written into the buffer.</summary>
    private Utf8JsonWriter CreateWriter(string section)
    {
        // Clearing first keeps bytes from an earlier change out of this one. The buffer and
        // Section are shared by the whole Api, so only one change can be built and sent at a time.
        _writeBuffer.Clear();
        // PatchAsync reads Section when it builds the path, so it must be set before the change is
        // sent.
        Client.Section = section;
        return new Utf8JsonWriter(_writeBuffer);
    }

    /// <summary>The resource being changed, and the PATCH that changes it.</summary>
    private sealed class Resource(HttpClient http)
    {
        public string Section { get; set; } = "";

        public async Task PatchAsync(ReadOnlyMemory<byte> body, CancellationToken cancellation)
        {
            using var content = new ReadOnlyMemoryContent(body);
            content.Headers.ContentType = new("application/json");
            using var response = await http.PatchAsync("api/v1/" + Section, content, cancellation);
            response.EnsureSuccessStatusCode();
        }
    }
}

/*
 * Stand-in for llama-server (the llama.cpp HTTP server), which cannot be had on this machine, and
 * no model is downloaded either. It takes the command line LlamaServerHost passes
 * (-m <model> --host <address> --port <port> -c <context>) and serves the two endpoints the host
 * calls on that address: GET /health and POST /v1/chat/completions. It loads no model: the model
 * file only has to exist, and each answer is the last user message of the request, tidied by fixed
 * rules (lines trimmed, runs of spaces and of blank lines collapsed). No reply is canned.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace LlamaServerStandIn;

/// <summary>llama-server の代役（モデルを使わず、受け取った依頼文から応答を作る）。</summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        string? model = null;
        var host = "127.0.0.1";
        var port = 8080;
        for (var i = 0; i + 1 < args.Length; i++)
        {
            switch (args[i])
            {
                case "-m": model = args[++i]; break;
                case "--host": host = args[++i]; break;
                case "--port": port = int.Parse(args[++i]); break;
                case "-c": _ = int.Parse(args[++i]); break;
            }
        }

        // The real server refuses to start without a loadable model file.
        if (model is null || !File.Exists(model))
        {
            Console.Error.WriteLine($"error: failed to load model '{model}'");
            return 1;
        }

        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://{host}:{port}/");
        listener.Start();
        Console.WriteLine($"server is listening on http://{host}:{port}");
        while (true)
        {
            var context = listener.GetContext();
            _ = Task.Run(() => Handle(context));
        }
    }

    private static void Handle(HttpListenerContext context)
    {
        var request = context.Request;
        try
        {
            var path = request.Url?.AbsolutePath;
            if (request.HttpMethod == "GET" && path == "/health")
            {
                Write(context, 200, new JsonObject { ["status"] = "ok" });
            }
            else if (request.HttpMethod == "POST" && path == "/v1/chat/completions")
            {
                using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
                var body = JsonNode.Parse(reader.ReadToEnd())!;
                var user = body["messages"]!.AsArray().LastOrDefault(m => (string?)m?["role"] == "user");
                var content = Tidy((string?)user?["content"] ?? "");
                Write(context, 200, new JsonObject
                {
                    ["choices"] = new JsonArray(new JsonObject
                    {
                        ["message"] = new JsonObject { ["content"] = content },
                    }),
                });
            }
            else
            {
                Write(context, 404, new JsonObject { ["error"] = "not found" });
            }
        }
        catch (Exception ex) when (ex is JsonException or NullReferenceException or InvalidOperationException)
        {
            Write(context, 400, new JsonObject { ["error"] = ex.Message });
        }
    }

    /// <summary>各行の前後の空白を除き、連続する空白と空行をひとつにまとめる。</summary>
    private static string Tidy(string text)
    {
        var lines = text.Replace("\r\n", "\n").Split('\n')
            .Select(l => Regex.Replace(l.Trim(), "[ \t　]{2,}", " "));
        return Regex.Replace(string.Join("\n", lines), "\n{3,}", "\n\n").Trim();
    }

    private static void Write(HttpListenerContext context, int status, JsonNode json)
    {
        var bytes = Encoding.UTF8.GetBytes(json.ToJsonString());
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }
}

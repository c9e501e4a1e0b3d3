// A stand-in for the Firmamex service, for running the JalmeZo library here; it is not the service.
// It checks each request's "sysania webId:hmac" signature against the WebId and ApiKey settings and answers
// with what it received: the route with its values, the webId, and the JSON body, the query or the uploaded file.
// It keeps nothing, has no accounts and signs nothing.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace FirmamexStub
{
	public static class Stub
	{
		static readonly String[] postRoutes = {
			"/api/{documentSet}/workflowSet", "/api/{firmamexId}/workflow", "/api/timestamp", "/api/timestamp/validate",
			"/developers/json", "/request", "/developers/generateAddInReport", "/api/{ticket}/signer/{stickerId}/update",
			"/api/pdf/pageData", "/api/print", "/developers/getJwtInfo", "/api/documentset", "/api/documentset/close",
			"/developers/docs", "/developers/delete/", "/developers/restore/", "/developers/template/save",
			"/developers/webhook", "/api/nom151/stamp", "/api/nom151/validate"
		};
		static readonly String[] getRoutes = {
			"/api/document", "/api/documentset/{id}", "/api/report/{ticket}", "/api/document/{ticket}/stamps",
			"/api/document/{ticket}/stamp/{stampHash}/pdf", "/api/certifiedEmail/{ticket}/data",
			"/api/v1/document/{ticket}/history/json", "/api/document/{type}/{ticket}", "/api/account"
		};

		public static void Main(String[] args)
		{
			Build(args).Run();
		}

		// The server, not yet started; "--urls", "--WebId" and "--ApiKey" come in args.
		public static WebApplication Build(String[] args)
		{
			WebApplication app = WebApplication.Create(args);
			String webId = app.Configuration["WebId"];
			String apiKey = app.Configuration["ApiKey"];
			foreach (String route in postRoutes)
				app.MapPost(route, (HttpRequest request) => Handle(request, route, webId, apiKey));
			foreach (String route in getRoutes)
				app.MapGet(route, (HttpRequest request) => Handle(request, route, webId, apiKey));
			return app;
		}

		static async Task<IResult> Handle(HttpRequest request, String route, String webId, String apiKey)
		{
			String authorization = request.Headers.Authorization.ToString();
			int colon = authorization.LastIndexOf(':');
			if (!authorization.StartsWith("sysania ") || colon < 8)
				return Refuse("no sysania Authorization header");
			if (authorization.Substring(8, colon - 8) != webId)
				return Refuse("unknown webId");

			Byte[] signed;
			Byte[] file = null;
			JsonNode received;
			if (request.HasFormContentType)
			{
				// Multipart: the signature covers the Content-SHA256 header, which must be the file's hash.
				IFormCollection form = await request.ReadFormAsync();
				using (MemoryStream ms = new MemoryStream())
				{
					await form.Files["file"].CopyToAsync(ms);
					file = ms.ToArray();
				}
				String fileHash = Convert.ToBase64String(SHA256.HashData(file));
				if (request.Headers["Content-SHA256"] != fileHash)
					return Refuse("the file does not match its Content-SHA256");
				signed = Encoding.UTF8.GetBytes(fileHash);
				JsonObject fields = new JsonObject();
				foreach (var field in form)
					fields[field.Key] = field.Value.ToString();
				received = new JsonObject { ["sha256"] = fileHash, ["size"] = file.Length, ["fields"] = fields };
			}
			else if (HttpMethods.IsPost(request.Method))
			{
				// JSON: the signature covers the raw body, parsed once it is checked.
				using (MemoryStream ms = new MemoryStream())
				{
					await request.Body.CopyToAsync(ms);
					signed = ms.ToArray();
				}
				received = null;
			}
			else
			{
				// GET: the signature covers the path and query.
				signed = Encoding.UTF8.GetBytes(request.Path.Value + request.QueryString.Value);
				JsonObject query = new JsonObject();
				foreach (var pair in request.Query)
					query[pair.Key] = pair.Value.ToString();
				received = query;
			}

			String hmac = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(apiKey), signed));
			if (authorization.Substring(colon + 1) != hmac)
				return Refuse("bad signature");
			received ??= JsonNode.Parse(signed);

			if (route == "/api/print")
				return Results.File(file, "application/pdf");
			JsonObject values = new JsonObject();
			foreach (var pair in request.RouteValues)
				values[pair.Key] = pair.Value?.ToString();
			JsonObject answer = new JsonObject { ["route"] = route, ["values"] = values, ["webId"] = webId, ["received"] = received };
			if (route.EndsWith("/history/json"))
				return Results.Json(new JsonArray(answer));
			return Results.Json(answer);
		}

		static IResult Refuse(String error)
		{
			return Results.Json(new JsonObject { ["error"] = error }, statusCode: 401);
		}
	}
}

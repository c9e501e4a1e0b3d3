using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalmeZo.Tests
{
	// Every call goes through FirmamexServices to the stand-in from stubs/, started here on a free port,
	// which answers with the route it served, the route's values and what it received.
	public class FirmamexServicesTests
	{
		/// <summary>
		/// A static initializer, so StartStub runs once, before url is first read, and the server
		/// stays up for every test in the class.
		/// </summary>
		static readonly String url = StartStub();
		const String body = "{\"ticket\":\"t1\"}";
		/// <summary>
		/// Tests compare this array by SHA-256 hash or byte for byte, so any change to the bytes on
		/// the way shows up as a mismatch.
		/// </summary>
		static readonly Byte[] file = { 0x25, 0x50, 0x44, 0x46, 0xFF, 0x00, 0x80 };

		static String StartStub()
		{
			// Port 0 lets the OS choose a free port, and the WebId and ApiKey are the ones Client
			// signs with.
			WebApplication app = FirmamexStub.Stub.Build(new[] {
				"--urls", "http://127.0.0.1:0", "--WebId", "test-web", "--ApiKey", "test-key", "--Logging:LogLevel:Default=Warning" });
			// Start returns once the server is listening, unlike Run, so Urls then holds the
			// address with the port actually bound.
			app.Start();
			return app.Urls.First();
		}

		static FirmamexServices Client(String apiKey = "test-key")
		{
			return new FirmamexServices("test-web", apiKey, url);
		}

		// The stand-in's answer, once it is seen to come from the route expected for the account.
		static JObject Answer(Object answer, String route)
		{
			// Some methods return a JObject and others a string, so anything that is not a JObject
			// is parsed from its text.
			JObject json = answer as JObject ?? JObject.Parse(answer.ToString());
			Assert.Equal(route, (String)json["route"]);
			Assert.Equal("test-web", (String)json["webId"]);
			return json;
		}

		// Connections to the stand-in that this side still holds open once the calls are done.
		static int OpenConnections()
		{
			int port = new Uri(url).Port;
			return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
				.Count(c => c.RemoteEndPoint.Port == port && c.State == TcpState.Established);
		}

		static String Sha256(Byte[] data)
		{
			return Convert.ToBase64String(SHA256.HashData(data));
		}

		[Fact]
		public void DocumentCallsPostTheirBodyToTheirRoutes()
		{
			FirmamexServices firmamex = Client();
			Assert.Equal("t1", (String)Answer(firmamex.request(body), "/developers/json")["received"]["ticket"]);
			Assert.Equal("t1", (String)Answer(firmamex.asyncRequest(body), "/request")["received"]["ticket"]);
			Assert.Equal("t1", (String)Answer(firmamex.docs(body), "/developers/docs")["received"]["ticket"]);
			Assert.Equal("t1", (String)Answer(firmamex.deleteDocument(body), "/developers/delete/")["received"]["ticket"]);
			Assert.Equal("t1", (String)Answer(firmamex.restoreDocument(body), "/developers/restore/")["received"]["ticket"]);
			// All five POSTs have returned by now, so a count of zero means the client kept no
			// connection open.
			Assert.Equal(0, OpenConnections());
		}

		[Fact]
		public void DocumentInformationIsAskedForByTicket()
		{
			FirmamexServices firmamex = Client();
			JObject document = Answer(firmamex.getDocument("original", "t1"), "/api/document/{type}/{ticket}");
			Assert.Equal("original", (String)document["values"]["type"]);
			Assert.Equal("t1", (String)document["values"]["ticket"]);
			JArray history = firmamex.getHistory("t1");
			Assert.Equal("t1", (String)Answer(history[0], "/api/v1/document/{ticket}/history/json")["values"]["ticket"]);
			Assert.Equal("t1", (String)Answer(firmamex.getAPIReport("t1"), "/api/report/{ticket}")["values"]["ticket"]);
		}

		[Fact]
		public void ListDocumentsSendsNextTokenOnlyWhenThereIsOne()
		{
			FirmamexServices firmamex = Client();
			JObject next = Answer(firmamex.listDocuments(1, 2, "n1"), "/api/document");
			Assert.Equal(new JObject { ["from"] = "1", ["to"] = "2", ["nextToken"] = "n1" }, next["received"]);
			JObject first = Answer(firmamex.listDocuments(1, 2, ""), "/api/document");
			// With an empty nextToken the key is left out of the query entirely rather than sent
			// empty.
			Assert.Equal(new JObject { ["from"] = "1", ["to"] = "2" }, first["received"]);
			Assert.Equal(0, OpenConnections());
		}

		[Fact]
		public void WorkflowsPostTheFlowForTheDocumentOrSet()
		{
			FirmamexServices firmamex = Client();
			JObject flow = new JObject { ["remind_every"] = "1d" };
			JObject workflow = Answer(firmamex.workflow("f1", flow), "/api/{firmamexId}/workflow");
			Assert.Equal("f1", (String)workflow["values"]["firmamexId"]);
			// The flow object comes back as the received body, and Assert.Equal compares the two
			// JTokens in depth.
			Assert.Equal(flow, workflow["received"]);
			JObject workflowSet = Answer(firmamex.workflowSet("s1", flow), "/api/{documentSet}/workflowSet");
			Assert.Equal("s1", (String)workflowSet["values"]["documentSet"]);
			Assert.Equal(flow, workflowSet["received"]);
		}

		[Fact]
		public void DocumentSetsAreCreatedClosedAndRead()
		{
			FirmamexServices firmamex = Client();
			Assert.Equal("t1", (String)Answer(firmamex.createDocumentSet(body), "/api/documentset")["received"]["ticket"]);
			Assert.Equal("t1", (String)Answer(firmamex.closeDocumentSet(body), "/api/documentset/close")["received"]["ticket"]);
			Assert.Equal("s1", (String)Answer(firmamex.getDocumentSet("s1"), "/api/documentset/{id}")["values"]["id"]);
		}

		[Fact]
		public void SignersAreUpdatedAndReportsGenerated()
		{
			FirmamexServices firmamex = Client();
			JObject signer = Answer(firmamex.updateSigner("t1", "st1", body), "/api/{ticket}/signer/{stickerId}/update");
			Assert.Equal("t1", (String)signer["values"]["ticket"]);
			Assert.Equal("st1", (String)signer["values"]["stickerId"]);
			Assert.Equal("t1", (String)signer["received"]["ticket"]);
			Assert.Equal("t1", (String)Answer(firmamex.generateAddInReport(body), "/developers/generateAddInReport")["received"]["ticket"]);
		}

		[Fact]
		public void TimestampsAreMadeAndValidatedByFileOrHash()
		{
			FirmamexServices firmamex = Client();
			Byte[] stamp = { 1, 2, 3 };
			Assert.Equal("t1", (String)Answer(firmamex.timestamp(body), "/api/timestamp")["received"]["ticket"]);
			JObject byFile = Answer(firmamex.timestampValidate(file, stamp), "/api/timestamp/validate");
			// Both arrays are sent in the JSON body as Base64 text; "AQID" is the Base64 of the
			// bytes 1, 2, 3.
			Assert.Equal(new JObject { ["file"] = Convert.ToBase64String(file), ["timestamp"] = "AQID" }, byFile["received"]);
			JObject byHash = Answer(firmamex.timestampValidate("ab12", stamp), "/api/timestamp/validate");
			Assert.Equal(new JObject { ["hash"] = "ab12", ["timestamp"] = "AQID" }, byHash["received"]);
		}

		[Fact]
		public void Nom151StampsUploadTheFileAndAreReadByTicket()
		{
			FirmamexServices firmamex = Client();
			Assert.Equal(Sha256(file), (String)Answer(firmamex.nom151Stamp(file), "/api/nom151/stamp")["received"]["sha256"]);
			Assert.Equal(Sha256(file), (String)Answer(firmamex.nom151Validate(file), "/api/nom151/validate")["received"]["sha256"]);
			Assert.Equal("t1", (String)Answer(firmamex.getNom151StampsForDocument("t1"), "/api/document/{ticket}/stamps")["values"]["ticket"]);
			JObject pdf = Answer(firmamex.getDocumentForStamp("t1", "h1"), "/api/document/{ticket}/stamp/{stampHash}/pdf");
			Assert.Equal("h1", (String)pdf["values"]["stampHash"]);
		}

		[Fact]
		public void PdfPageDataSendsFileAndPageAndPrintGivesBackTheServersBytes()
		{
			FirmamexServices firmamex = Client();
			JObject pageData = Answer(firmamex.getPageData(file, 3), "/api/pdf/pageData");
			Assert.Equal(Sha256(file), (String)pageData["received"]["sha256"]);
			// Form fields come back as strings, so page 3 is read as "3".
			Assert.Equal("3", (String)pageData["received"]["fields"]["page"]);
			Assert.Equal(file, firmamex.print(file));
			Assert.Equal(0, OpenConnections());
		}

		[Fact]
		public void JwtInfoAndTemplatesPostTheirBody()
		{
			FirmamexServices firmamex = Client();
			Assert.Equal("t1", (String)Answer(firmamex.getJwtInfo(body), "/developers/getJwtInfo")["received"]["ticket"]);
			Assert.Equal("t1", (String)Answer(firmamex.saveTemplate(body), "/developers/template/save")["received"]["ticket"]);
		}

		[Fact]
		public void WebhookDataAndDocumentAreTheServersAnswer()
		{
			FirmamexServices firmamex = Client();
			String data = firmamex.getData(body);
			Assert.Equal("t1", (String)Answer(data, "/developers/webhook")["received"]["ticket"]);
			// The test expects getDocumentFromWebhook to give, as raw bytes, the same answer that
			// getData returns as text.
			Assert.Equal(Encoding.UTF8.GetBytes(data), firmamex.getDocumentFromWebhook(body));
		}

		[Fact]
		public void CertifiedEmailAndAccountAreRead()
		{
			FirmamexServices firmamex = Client();
			Assert.Equal("t1", (String)Answer(firmamex.getCertifiedEmailData("t1"), "/api/certifiedEmail/{ticket}/data")["values"]["ticket"]);
			Answer(firmamex.accountInfo(), "/api/account");
		}

		[Fact]
		public void CallsGoThroughTheProxyWhenOneIsSet()
		{
			FirmamexServices firmamex = new FirmamexServices("test-web", "test-key", "http://firmamex.invalid");
			firmamex.SetProxy(url, "", "");
			Answer(firmamex.request(body), "/developers/json");
			Answer(firmamex.accountInfo(), "/api/account");
			Answer(firmamex.nom151Stamp(file), "/api/nom151/stamp");
		}

		[Fact]
		public void AWrongKeyGetsTheRefusal()
		{
			FirmamexServices firmamex = Client("wrong-key");
			// The webId matches, so the refusal comes from the signature check on the JSON, GET
			// and multipart paths alike; the 401 body is returned as a string and parsed here.
			Assert.Equal("bad signature", (String)JObject.Parse(firmamex.request(body))["error"]);
			Assert.Equal("bad signature", (String)JObject.Parse(firmamex.accountInfo())["error"]);
			Assert.Equal("bad signature", (String)JObject.Parse(firmamex.nom151Stamp(file))["error"]);
		}
	}
}

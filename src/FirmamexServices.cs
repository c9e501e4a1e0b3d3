/*
 * Turns each public call into one signed HTTP request to a remote web API and waits for it
 * synchronously. A public method first points the shared requestUrl field at the regular or async
 * host, or at the constructor's custom URL. It then hands the path and payload to hashAndPost,
 * hashAndGet, hashAndGetArray or a multipart helper. Those helpers sign with HMAC-SHA256 keyed by
 * apiKey, run post, get or postMultipart on the thread pool and block on the result. Each request
 * builds and disposes its own HttpClient, going through a proxy once SetProxy has given a URL.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Net.Http;
using System.Net;
using System.IO;
using System.Linq;
using System.Net.Http.Json;

namespace JalmeZo
{
	public class FirmamexServices
	{

		/// <summary>
		/// webId is sent before the colon in every Authorization header; apiKey only keys the HMAC
		/// and is never placed in a request itself.
		/// </summary>
		private String webId;
		private String apiKey;

		/// <summary>
		/// This is the host each helper reads; every public method rewrites it through setBaseUrl
		/// or setAsyncBaseUrl right before calling a helper.
		/// </summary>
		private String requestUrl = "";
		private String customUrl = "";
		/// <summary>
		/// Set only by the three-argument constructor; when true, setBaseUrl and setAsyncBaseUrl
		/// both yield customUrl, so regular and async calls go to the same host.
		/// </summary>
		private Boolean customUrlactive = false;
		private String baseUrl = "https://firmamex.com";
		private String asyncBaseUrl = "https://async.firmamex.com";

		/// <summary>
		/// An empty proxyUrl means a direct connection. Username and password start as empty
		/// strings, not null, so once a proxy URL is set a NetworkCredential is attached even
		/// without credentials, unless null is passed.
		/// </summary>
		private String proxyUrl = "";
		private String proxyUsername = "";
		private String proxyPassword = "";

		// CTOR
		public FirmamexServices(String webId, String apiKey, String url)
		{
			// A custom URL replaces both the regular and the async host for the life of the
			// instance.
			this.customUrlactive = true;
			this.requestUrl = url;
			this.customUrl = url;
			this.webId = webId;
			this.apiKey = apiKey;
		}
		public FirmamexServices(String webId, String apiKey)
		{
			this.requestUrl = baseUrl;
			this.webId = webId;
			this.apiKey = apiKey;

		}

		//Proxy Setting
		public void SetProxy(string proxyUrl, string proxyUsername, string proxyPassword)
		{

			// Takes effect from the next request, since each request builds its own HttpClient
			// from these fields.
			this.proxyUrl = proxyUrl;
			this.proxyUsername = proxyUsername;
			this.proxyPassword = proxyPassword;
		}

		//Set base url
		private void setBaseUrl()
		{
			requestUrl = customUrlactive ? customUrl : baseUrl;
		}

		//Set async base url
		private void setAsyncBaseUrl()
		{
			requestUrl = customUrlactive ? customUrl : asyncBaseUrl;
		}

		//Firmamex Services
		//===============================================================
		//Add a workflow set to a document set.
		public JObject workflowSet(string documentSet, JObject flow)
		{
			setBaseUrl();
			// Formatting.None gives the compact text that hashAndPost both signs and posts, so the
			// body must reach post unchanged after signing.
			String responseJson = hashAndPost(flow.ToString(Formatting.None), "/api/" + documentSet + "/workflowSet", "text").ToString();
			return JObject.Parse(responseJson);
		}

		//Add a workflow to one document
		public JObject workflow(String firmamexId, JObject flow)
		{
			setBaseUrl();
			String responseJson = hashAndPost(flow.ToString(Formatting.None), "/api/" + firmamexId + "/workflow", "text").ToString();
			return JObject.Parse(responseJson);
		}

		//Create a timestamp
		public JObject timestamp(String parameters)
		{
			setBaseUrl();
			String responseJson = hashAndPost(parameters, "/api/timestamp", "text").ToString();
			return JObject.Parse(responseJson);
		}

		//Timestamps validation with document
		public JObject timestampValidate(byte[] file, byte[] timestamp)
		{
			setBaseUrl();

			// The file and token are Base64-encoded into JSON fields, so this is a plain signed
			// JSON post rather than a multipart upload.
			JObject requestJObject = new JObject
				{
					new JProperty("file", Convert.ToBase64String(file)),
					new JProperty("timestamp", Convert.ToBase64String(timestamp))
				};
			String responseJson = hashAndPost(requestJObject.ToString(Formatting.None), "/api/timestamp/validate", "text").ToString();
			return JObject.Parse(responseJson);
		}

		//Timestamps validation with hexHash
		public JObject timestampValidate(String hexHash, byte[] timestamp)
		{
			setBaseUrl();

			// Same endpoint as the file overload, but the document is identified by the hex hash
			// string, passed as is, instead of by its bytes.
			JObject requestJObject = new JObject
				{
					new JProperty("hash", hexHash),
					new JProperty("timestamp", Convert.ToBase64String(timestamp))
				};
			String responseJson = hashAndPost(requestJObject.ToString(Formatting.None), "/api/timestamp/validate", "text").ToString();
			return JObject.Parse(responseJson);
		}

		//Make a request to Firmamex API
		public String request(String parameters)
		{
			setBaseUrl();
			String responseString = hashAndPost(parameters, "/developers/json", "text").ToString();
			return responseString;
		}

		//Make an asynchronous, non-blocking request to Firmamex API
		public String asyncRequest(String parameters)
		{
			setAsyncBaseUrl();
			String responseString = hashAndPost(parameters, "/request", "text").ToString();
			return responseString;
		}

		//Generate add-in report
		public String generateAddInReport(String parameters)
		{
			setBaseUrl();
			String responseString = hashAndPost(parameters, "/developers/generateAddInReport", "text").ToString();
			return responseString;
		}

		//Update sticker information
		public String updateSigner(String ticket, String stickerId, String parameters)
		{
			setBaseUrl();
			String responseString = hashAndPost(parameters, "/api/" + ticket + "/signer/" + stickerId + "/update", "text").ToString();
			return responseString;
		}

		//Get PDF page data
		public String getPageData(Byte[] binaryFile, int page)
		{
			setBaseUrl();
			// Multipart calls sign differently from JSON posts: the HMAC covers the Base64 text of
			// the file's SHA-256 digest, and that same text travels in the Content-SHA256 header.
			// A 32-byte digest gives a 44-character Base64 string, whose UTF-8 bytes are what
			// hmacSha256 hashes.
			byte[] dataHashBytes = null;
			using (SHA256 mySHA256 = SHA256.Create())
			{
				dataHashBytes = mySHA256.ComputeHash(binaryFile);
			}

			String dataHashBase64String = Convert.ToBase64String(dataHashBytes);
			Byte[] hmacArray = hmacSha256(apiKey, dataHashBase64String);
			String hmacB64 = Convert.ToBase64String(hmacArray);
			CustomHeaderData customHeaderData = new CustomHeaderData(binaryFile, dataHashBase64String, hmacB64);

			// These two parts replace the default single file part: the PDF under name file and
			// the page number as text under name page, so page 3 is sent as the string 3. The
			// second entry's BinaryFile is never read, because type 2 parts use Value.
			AddDataMultipart[] addDataMultiparts = new AddDataMultipart[] {
				new AddDataMultipart(1, "", binaryFile, "file", "filename"),
				new AddDataMultipart(2, Convert.ToString(page), binaryFile, "page", "page")
			};

			return hashAndPostMultiPart("/api/pdf/pageData", "text", customHeaderData, addDataMultiparts).ToString();
		}

		//Print document
		public byte[] print(Byte[] binaryFile)
		{
			setBaseUrl();
			byte[] dataHashBytes = null;
			using (SHA256 mySHA256 = SHA256.Create())
			{
				dataHashBytes = mySHA256.ComputeHash(binaryFile);
			}

			String dataHashBase64String = Convert.ToBase64String(dataHashBytes);
			Byte[] hmacArray = hmacSha256(apiKey, dataHashBase64String);
			String hmacB64 = Convert.ToBase64String(hmacArray);
			CustomHeaderData customHeaderData = new CustomHeaderData(binaryFile, dataHashBase64String, hmacB64);

            // arrayBuffer is not text, so postMultipart returns the raw response bytes, which the
            // buffer helper casts to byte[]. Null parts make postMultipart add the file as its
            // default part.
            return hashAndPostMultiPartBuffer("/api/print", "arrayBuffer", customHeaderData, null);
		}

		//Check the credentials of an access token (JWT).
		public String getJwtInfo(String parameters)
		{
			setBaseUrl();
			String responseString = hashAndPost(parameters, "/developers/getJwtInfo", "text").ToString();
			return responseString;
		}

		//Create a new document set.
		public String createDocumentSet(String parameters)
		{
			setBaseUrl();
			String responseString = hashAndPost(parameters, "/api/documentset", "text").ToString();
			return responseString;
		}

		//List documents processed by your account
		public JObject listDocuments(long from, long to, String nextToken)
		{
			setBaseUrl();
			JObject result= null;
			if (!String.IsNullOrEmpty(nextToken))
			{
				// The query string is part of the path that hashAndGet signs, so from 100 and to
				// 200 sign and request /api/document?from=100&to=200; the nextToken pair is added
				// only for a non-empty token.
				result = hashAndGet("/api/document?from=" + from + "&to=" + to + "&nextToken=" + nextToken, "text");
			}
			else
			{
				result = hashAndGet("/api/document?from=" + from + "&to=" + to, "text");
			}
			return result;
		}

		//Close a document set
		public String closeDocumentSet(String parameters)
		{
			setBaseUrl();
			String responseString = hashAndPost(parameters, "/api/documentset/close", "text").ToString();
			return responseString;
		}

		public JObject getDocumentSet(String id)
		{
			setBaseUrl();
			JObject result = hashAndGet("/api/documentset/" + id, "text");
			return result;
		}

		public JObject getAPIReport(String ticket)
		{
			setBaseUrl();
			JObject result = hashAndGet("/api/report/" + ticket, "text");
			return result;
		}

		public JObject getNom151StampsForDocument(String ticket)
		{
			setBaseUrl();
			JObject result = hashAndGet("/api/document/" + ticket + "/stamps", "text");
			return result;
		}

		public JObject getDocumentForStamp(String ticket, String stampHash)
		{
			setBaseUrl();
			JObject result = hashAndGet("/api/document/" + ticket + "/stamp/" + stampHash + "/pdf", "text");
			return result;
		}

		public JObject getCertifiedEmailData(String ticket)
		{
			setBaseUrl();
			JObject result = hashAndGet("/api/certifiedEmail/" + ticket + "/data", "text");
			return result;
		}

		public String docs(String parameters)
		{
			setBaseUrl();
			String responseString = hashAndPost(parameters, "/developers/docs", "text").ToString();
			return responseString;
		}

		// The method sends your request to the Developers API to delete an existing document.
		public String deleteDocument(String parameters)
		{
			setBaseUrl();
			String responseString = hashAndPost(parameters, "/developers/delete/", "text").ToString();
			return responseString;
		}

		public JArray getHistory(String ticket)
		{
			setBaseUrl();
			// This is the one call here that expects a top-level JSON array; JArray.Parse throws
			// if the body is an object.
			JArray result = hashAndGetArray("/api/v1/document/" + ticket + "/history/json", "text");
			return result;
		}

		public String restoreDocument(String parameters)
		{
			setBaseUrl();
			String responseString = hashAndPost(parameters, "/developers/restore/", "text").ToString();
			return responseString;
		}

		public String saveTemplate(String parameters)
		{
			setBaseUrl();
			String responseString = hashAndPost(parameters, "/developers/template/save", "text").ToString();
			return responseString;
		}

		public String getData(String parameters)
		{
			setBaseUrl();
			String responseString = hashAndPost(parameters, "/developers/webhook", "text").ToString();
			return responseString;
		}

		public Byte[] getDocumentFromWebhook(String parameters)
		{
			setBaseUrl();
			// Same endpoint as getData, but responseType bytes makes post return the raw body as
			// byte[], so this cast holds; with text the result would be a string and the cast
			// would throw.
			return (Byte[])hashAndPost(parameters, "/developers/webhook", "bytes");
		}

		public JObject getDocument(String type, String ticket)
		{
			setBaseUrl();
			JObject result = hashAndGet("/api/document/" + type + "/" + ticket, "text");
			return result;
		}

		//Create a stamp
		public String nom151Stamp(Byte[] binaryFile)
		{
			setBaseUrl();
			byte[] dataHashBytes = null;
			using (SHA256 mySHA256 = SHA256.Create())
			{
				dataHashBytes = mySHA256.ComputeHash(binaryFile);
			}

			String dataHashBase64String = Convert.ToBase64String(dataHashBytes);
			Byte[] hmacArray = hmacSha256(apiKey, dataHashBase64String);
			String hmacB64 = Convert.ToBase64String(hmacArray);
			CustomHeaderData customHeaderData = new CustomHeaderData(binaryFile, dataHashBase64String, hmacB64);

			// Null parts make postMultipart send only the file, under name file with filename
			// filename.
			return hashAndPostMultiPart("/api/nom151/stamp", "text", customHeaderData, null).ToString();
		}

		//Validate a stamp
		public String nom151Validate(Byte[] binaryFile)
		{
			setBaseUrl();
			byte[] dataHashBytes = null;
			using (SHA256 mySHA256 = SHA256.Create())
			{
				dataHashBytes = mySHA256.ComputeHash(binaryFile);
			}

			String dataHashBase64String = Convert.ToBase64String(dataHashBytes);
			Byte[] hmacArray = hmacSha256(apiKey, dataHashBase64String);
			String hmacB64 = Convert.ToBase64String(hmacArray);
			CustomHeaderData customHeaderData = new CustomHeaderData(binaryFile, dataHashBase64String, hmacB64);

			return hashAndPostMultiPart("/api/nom151/validate", "text", customHeaderData, null).ToString();
		}

		//Get account info
		public String accountInfo()
		{
			setBaseUrl();
			// hashAndGet has already parsed the body, so this returns the JObject's indented
			// re-serialization rather than the server's raw text.
			String responseString = hashAndGet("/api/account", "text").ToString();
			return responseString;
		}

		//Private methods
		//===============================================================


		//Base64 encoder
		private static string Base64Encode(string plainText)
		{
			var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
			return Convert.ToBase64String(plainTextBytes);
		}

		/// <summary>
		/// Unlike post, the full URL is built here by string concatenation, so a custom base keeps
		/// its path: a base of host/x with /api/nom151/stamp gives host/x/api/nom151/stamp. The
		/// signature comes from the caller inside customHeaderData.
		/// </summary>
		private Object hashAndPostMultiPart(string path, string responseType, CustomHeaderData customHeaderData, AddDataMultipart[] addDataMultiparts)
		{

			string restRequestURL = this.requestUrl + path;

			var resultTask = System.Threading.Tasks.Task.Run<Object>(async () =>
				 await this.postMultipart(this.webId, restRequestURL, responseType, customHeaderData, addDataMultiparts)
			);
			System.Threading.Tasks.Task.WaitAll();

			// Result blocks the calling thread until the request task completes and rethrows any
			// failure wrapped in an AggregateException.
			return resultTask.Result;
		}

        private Byte[] hashAndPostMultiPartBuffer(string path, string responseType, CustomHeaderData customHeaderData, AddDataMultipart[] addDataMultiparts)
        {

            string restRequestURL = this.requestUrl + path;

            var resultTask = System.Threading.Tasks.Task.Run<Object>(async () =>
                 await this.postMultipart(this.webId, restRequestURL, responseType, customHeaderData, addDataMultiparts)
            );
            System.Threading.Tasks.Task.WaitAll();

			// The cast holds only when responseType is not text, since postMultipart then returns
			// byte[]; a text response is a string and would raise InvalidCastException here.
			return (Byte[])resultTask.Result;
        }

        /// Converts an object into a Byte array.
        /// <param name="objData">Object that will be converted</param>
        /// <returns>Byte[] array, in case of success, otherwise, null</returns>
        public static Byte[] ObjectToByteArray(Object objData)
		{
			if (objData == null)
				return null;

			// Serializes with System.Text.Json rather than Newtonsoft: property names stay as
			// declared, output is indented and null-valued properties are left out, then the text
			// is UTF-8 encoded.
			return System.Text.Encoding.UTF8.GetBytes(System.Text.Json.JsonSerializer.Serialize(objData, GetJsonSerializerOptions()));
		}


		private static JsonSerializerOptions GetJsonSerializerOptions()
		{
			return new JsonSerializerOptions()
			{
				PropertyNamingPolicy = null,
				WriteIndented = true,
				AllowTrailingCommas = true,
				DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
			};
		}

		private Byte[] hmacSha256BinaryFile(String key, Byte[] dataBytes)
		{
			System.Text.Encoding enc = System.Text.Encoding.UTF8;
			byte[] convertedKey = enc.GetBytes(key);
			HMACSHA256 myhmacsha256 = new HMACSHA256(convertedKey);

			myhmacsha256.Initialize();

			var hashArray = myhmacsha256.ComputeHash(dataBytes);

			return hashArray;
		}

		/// <summary>
		/// Key and message are both taken as UTF-8 bytes; the digest is always 32 bytes, which
		/// Base64-encodes to the 44 characters placed after the colon in the Authorization header.
		/// </summary>
		private Byte[] hmacSha256(String key, String data)
		{
			System.Text.Encoding enc = System.Text.Encoding.UTF8;
			byte[] convertedKey = enc.GetBytes(key);
			HMACSHA256 myhmacsha256 = new HMACSHA256(convertedKey);

			myhmacsha256.Initialize();

			byte[] rawMessage = enc.GetBytes(data);
			var hashArray = myhmacsha256.ComputeHash(rawMessage);

			return hashArray;
		}

		private String readStreamAsString(System.IO.Stream stream)
		{
			System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);
			String result = "";
			String value = "";
			while ((value = streamReader.ReadLine()) != null)
			{
				result = value;
			}
			return result;
		}

		private byte[] readStreamAsBytes(System.IO.Stream stream)
		{
			var buffer = new byte[2048];
			using (var ms = new MemoryStream())
			{
				while (true)
				{
					// Copies the body in chunks of at most 2048 bytes until Read returns 0 at end
					// of stream; a 5000-byte body needs at least three reads, for example 2048,
					// 2048 and 904.
					var read = stream.Read(buffer, 0, buffer.Length);
					if (read <= 0)
						break;
					ms.Write(buffer, 0, read);
				}
				return ms.ToArray();
			}
		}

		private Object hashAndPost(String jsonParams, String path, String responseType)
		{
			// The HMAC covers the exact JSON text that post sends as the body; webId and this
			// Base64 HMAC form the Authorization value.
			Byte[] hmacArray = hmacSha256(apiKey, jsonParams);
			string hmacB64 = System.Convert.ToBase64String(hmacArray);

			var resultTask = System.Threading.Tasks.Task.Run<Object>(async () =>
				 await this.post(jsonParams, this.webId, hmacB64, this.requestUrl, path, responseType)
			);
			System.Threading.Tasks.Task.WaitAll();
			// The Object is a string for text responses and a byte[] otherwise, which is why
			// callers either call ToString or cast.
			var result = resultTask.Result;

			return result;
		}

		private JObject hashAndGet(String path, String responseType)
		{
			// A GET has no body, so the signed message is the relative path including any query
			// string.
			Byte[] hmacArray = hmacSha256(apiKey, path);
			string hmacB64 = System.Convert.ToBase64String(hmacArray);

			var resultTask = System.Threading.Tasks.Task.Run<Object>(async () =>
				 await this.get(this.webId, hmacB64, this.requestUrl, path, responseType)
			);
			System.Threading.Tasks.Task.WaitAll();
			var result = resultTask.Result;

			string resultString = result.ToString();
			// A body that is not a JSON object, such as an empty or HTML error body, makes
			// JObject.Parse throw.
			JObject resultJObject = JObject.Parse(resultString);
			return resultJObject;
		}

		private JArray hashAndGetArray(String path, String responseType)
		{
			Byte[] hmacArray = hmacSha256(apiKey, path);
			string hmacB64 = System.Convert.ToBase64String(hmacArray);

			var resultTask = System.Threading.Tasks.Task.Run<Object>(async () =>
				 await this.get(this.webId, hmacB64, this.requestUrl, path, responseType)
			);
			System.Threading.Tasks.Task.WaitAll();
			var result = resultTask.Result;

			string resultString = result.ToString();
			JArray resultJArray = JArray.Parse(resultString);
			return resultJArray;
		}

		private async System.Threading.Tasks.Task<Object> postMultipart(String webId,
																				String restRequestURL, String responseType,
																				CustomHeaderData customHeaderData,
																				AddDataMultipart[] addDataMultiparts)
		{

			// BaseAddress comes from the fixed regular host but does not decide the target,
			// because the request URI built from restRequestURL is absolute.
			var baseUri = new Uri(this.baseUrl, UriKind.Absolute);
			var uri = new Uri(restRequestURL, UriKind.Absolute);

			// Uso de proxy en caso que se haya configurado.
			HttpClient client;
			// The proxy handler is rebuilt per request from the current proxy fields; proxyUrl
			// must be an absolute URI or new Uri throws UriFormatException.
			if (!String.IsNullOrEmpty(proxyUrl))
			{
				WebProxy proxy = new WebProxy();
				Uri proxyUri = new Uri(proxyUrl);
				proxy.Address = proxyUri;
				if (proxyUsername != null && proxyPassword != null)
				{
					proxy.Credentials = new NetworkCredential(proxyUsername, proxyPassword);
				}
				HttpClientHandler httpClientHandler = new HttpClientHandler();
				httpClientHandler.Proxy = proxy;
				client = new HttpClient(httpClientHandler);
			}
			else
			{
				client = new HttpClient();
			}
			// Se libera al terminar, junto con su handler.
			using HttpClient usedClient = client;
			client.BaseAddress = baseUri;
			// The scheme sysania carries webId and the HMAC of the file hash, while Content-SHA256
			// carries the Base64 hash itself.
			client.DefaultRequestHeaders.Authorization =
				 new AuthenticationHeaderValue("sysania", webId + ":" + customHeaderData.hmacB64);
			client.DefaultRequestHeaders.Accept.Add(
			new MediaTypeWithQualityHeaderValue("multipart/form-data"));
			client.DefaultRequestHeaders.Add("Content-SHA256", customHeaderData.base64Hash);

			using var multipartFormDataContent = new MultipartFormDataContent("NKdKd9Yk");
			multipartFormDataContent.Headers.ContentType.MediaType = "multipart/form-data";

			if (addDataMultiparts != null)
			{
				foreach (AddDataMultipart AddData in addDataMultiparts)
				{
					// Type 1 adds BinaryFile as a file part with Name and FileName, type 2 adds
					// Value as a text part, and any other Type adds nothing.
					switch (AddData.Type)
					{
						case 1:
							//BINARY
							var streamBinaryFile = new MemoryStream(AddData.BinaryFile);
							multipartFormDataContent.Add(new StreamContent(streamBinaryFile),
																		 AddData.Name,
																		 AddData.FileName);
							break;
						case 2:
							//STRING
							StringContent stringContent = new StringContent(AddData.Value);
							multipartFormDataContent.Add(stringContent, AddData.Name);
							break;
					}
				}
			}
			else
			{
				// Without explicit parts, the file from customHeaderData is the only part, sent
				// under name file with filename filename.
				var streamBinaryFile = new MemoryStream(customHeaderData.binaryFile);
				multipartFormDataContent.Add(new StreamContent(streamBinaryFile), "file", "filename");
			}

			// snd
			using HttpResponseMessage response = await client.PostAsync(uri, multipartFormDataContent);

			// rcv
			if (responseType != "text")
				return readStreamAsBytes(await response.Content.ReadAsStreamAsync());
			// Any responseType other than text returned bytes above; text reads the whole body as
			// a string whatever the status code, so error responses come back as body text rather
			// than as exceptions.
			var result = await response.Content.ReadAsStringAsync();

			return result;
		}


		private async System.Threading.Tasks.Task<Object> post(String parameters, String webId,
																				String hmacB64, String baseUrl,
																				String path, String responseType)
		{
			var baseUri = new Uri(baseUrl, UriKind.Absolute);
			// The path is relative and resolved against BaseAddress, and since every path starts
			// with a slash it replaces any path in the base: a custom base of host/x with
			// /api/account resolves to host/api/account, unlike the multipart helpers.
			var uri = new Uri(path, UriKind.Relative);

			// Uso de proxy en caso que se haya configurado.
			HttpClient client;
			if (!String.IsNullOrEmpty(proxyUrl))
			{
				WebProxy proxy = new WebProxy();
				Uri proxyUri = new Uri(proxyUrl);
				proxy.Address = proxyUri;
				if (proxyUsername != null && proxyPassword != null)
				{
					proxy.Credentials = new NetworkCredential(proxyUsername, proxyPassword);
				}
				HttpClientHandler httpClientHandler = new HttpClientHandler();
				httpClientHandler.Proxy = proxy;
				client = new HttpClient(httpClientHandler);
			}
			else
			{
				client = new HttpClient();
			}
			// Se libera al terminar, junto con su handler.
			using HttpClient usedClient = client;

			client.BaseAddress = baseUri;

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("sysania",
				 	webId + ":" + hmacB64);

			client.DefaultRequestHeaders.Accept.Add(
				new MediaTypeWithQualityHeaderValue("application/json"));

			using StringContent data = new StringContent(parameters, Encoding.UTF8, "application/json");

			using HttpResponseMessage response = await client.PostAsync(uri, data);

			// bytes, as used by getDocumentFromWebhook, or any value other than text returns the
			// raw body as byte[].
			if (responseType != "text")
				return readStreamAsBytes(await response.Content.ReadAsStreamAsync());

			var stringResult = await response.Content.ReadAsStringAsync();

			return stringResult;
		}

		private async System.Threading.Tasks.Task<Object> get(String webId, String hmacB64,
																				String baseUrl, String path,
																				String responseType)
		{
			// Same client setup as post without a body; responseType is not consulted here and the
			// body is always returned as a string for hashAndGet or hashAndGetArray to parse.
			var baseUri = new Uri(baseUrl, UriKind.Absolute);
			var uri = new Uri(path, UriKind.Relative);

			// Uso de proxy en caso que se haya configurado.
			HttpClient client;
			if (!String.IsNullOrEmpty(proxyUrl))
			{
				WebProxy proxy = new WebProxy();
				Uri proxyUri = new Uri(proxyUrl);
				proxy.Address = proxyUri;
				if (proxyUsername != null && proxyPassword != null)
				{
					proxy.Credentials = new NetworkCredential(proxyUsername, proxyPassword);
				}
				HttpClientHandler httpClientHandler = new HttpClientHandler();
				httpClientHandler.Proxy = proxy;
				client = new HttpClient(httpClientHandler);
			}
			else
			{
				client = new HttpClient();
			}
			// Se libera al terminar, junto con su handler.
			using HttpClient usedClient = client;

			client.BaseAddress = baseUri;

			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("sysania",
																																	webId + ":" + hmacB64);

			client.DefaultRequestHeaders.Accept.Add(
				new MediaTypeWithQualityHeaderValue("application/json"));

			using HttpResponseMessage response = await client.GetAsync(uri);

			var jsonResponse = await response.Content.ReadAsStringAsync();

			return jsonResponse;
		}
	}
}

// Example: dotnet run --project example -- <url> <webId> <apiKey> <file>
using System;
using System.IO;
using JalmeZo;

// The constructor takes webId, apiKey, then url, while the command line puts url first.
FirmamexServices firmamex = new FirmamexServices(args[1], args[2], args[0]);
Byte[] file = File.ReadAllBytes(args[3]);

Console.WriteLine(firmamex.request("{\"b64_doc\":{\"name\":\"" + Path.GetFileName(args[3]) + "\",\"data\":\"" + Convert.ToBase64String(file) + "\"}}"));
Console.WriteLine(firmamex.nom151Stamp(file));
Console.WriteLine(firmamex.accountInfo());

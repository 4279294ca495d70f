/*
 * Reads publisher-signed JSON manifests and checks them against constants compiled into this
 * build. Open unwraps a two-field envelope, verifies an ECDSA P-256 signature with an embedded
 * public key and strictly deserializes the payload. Contract applies shared version, channel and
 * platform rules, VerifyInstalled and Catalog add their own identity checks, and VerifyBytes
 * compares a stream's size and SHA-256 digest.
 */
using System.IO; using System.Net; using System.Net.Http; using System.Reflection; using System.Security.Cryptography; using System.Text; using System.Text.Json; using System.Text.RegularExpressions;
namespace MakerWorldMonitor.Release;
/// <summary>
/// IsDigest accepts exactly 64 lowercase hex characters and is false for null.
/// RejectDuplicateProperties recurses through objects and arrays and compares names
/// case-insensitively, so "size" beside "Size" is refused even though deserialization matches names
/// case-sensitively.
/// </summary>
internal static class ReleaseIntegrity{internal const int Schema=1;internal const string Revision="5.6.0.76";internal const string ProductVersion="1.0.0";internal const string CatalogUrl="https://landeren.example/free/updates/catalog.json";internal const string Channel="public";internal static readonly JsonSerializerOptions Json=new(){PropertyNameCaseInsensitive=false,UnmappedMemberHandling=System.Text.Json.Serialization.JsonUnmappedMemberHandling.Disallow,RespectNullableAnnotations=true,RespectRequiredConstructorParameters=true,MaxDepth=12};internal static bool IsDigest(string? s)=>s?.Length==64&&s.All(c=>c is>='0'and<='9'or>='a'and<='f');internal static void RejectDuplicateProperties(JsonElement e){if(e.ValueKind==JsonValueKind.Object){var n=new HashSet<string>(StringComparer.OrdinalIgnoreCase);foreach(var p in e.EnumerateObject()){if(!n.Add(p.Name))throw new InvalidDataException("Duplicate field");RejectDuplicateProperties(p.Value);}}else if(e.ValueKind==JsonValueKind.Array){foreach(var x in e.EnumerateArray())RejectDuplicateProperties(x);}}
 private static byte[] ReadSmall(string file){using var f=File.OpenRead(file);if(f.Length<2||f.Length>512*1024)throw new InvalidDataException("Invalid manifest length");var b=new byte[(int)f.Length];f.ReadExactly(b);return b;}
 /// <summary>
 /// The envelope must be an object with exactly two properties; since duplicates are already
 /// refused, they must be payload and signature or GetProperty throws.
 /// </summary>
 internal static T Open<T>(string file){byte[] raw=ReadSmall(file);using var doc=JsonDocument.Parse(raw,new JsonDocumentOptions{MaxDepth=4});RejectDuplicateProperties(doc.RootElement);var root=doc.RootElement;if(root.EnumerateObject().Count()!=2)throw new InvalidDataException("Invalid signed envelope");
 byte[] payload=root.GetProperty("payload").GetBytesFromBase64(),sig=root.GetProperty("signature").GetBytesFromBase64();using var pub=Assembly.GetExecutingAssembly().GetManifestResourceStream("LandeRen.Free.Publisher")??throw new InvalidDataException("Missing publisher");using var m=new MemoryStream();pub.CopyTo(m);byte[] key=m.ToArray();using var ecdsa=ECDsa.Create();ecdsa.ImportSubjectPublicKeyInfo(key,out int used);
 // The key must import with no trailing bytes and be 256-bit, and the signature uses the fixed
 // 64-byte r-and-s form over SHA-256 of the raw payload.
 if(used!=key.Length||ecdsa.KeySize!=256||!ecdsa.VerifyData(payload,sig,HashAlgorithmName.SHA256,DSASignatureFormat.IeeeP1363FixedFieldConcatenation))throw new InvalidDataException("Publisher signature invalid");
 // The payload is parsed only after the signature passes; unknown members or missing required ones
 // fail deserialization.
 using var pd=JsonDocument.Parse(payload,new JsonDocumentOptions{MaxDepth=12});RejectDuplicateProperties(pd.RootElement);return JsonSerializer.Deserialize<T>(pd.RootElement,Json)??throw new InvalidDataException("Manifest missing");}
 /// <summary>
 /// Allows a single name of up to 100 characters with no separators or "..", so Path.Combine keeps
 /// it inside the release folder.
 /// </summary>
 private static bool SafeName(string name)=>name.Length<=100&&Regex.IsMatch(name,@"\A[A-Za-z0-9_][A-Za-z0-9._-]*\z")&&!name.Contains("..",StringComparison.Ordinal);
 private static void Contract(string id,string revision,string version,string channel,string published,string platform,int schema,int os,string minimumClient){if(!Version.TryParse(revision,out var rev)||rev.Revision<0||rev.ToString()!=revision||!Version.TryParse(version,out var ver)||ver.Build<0||ver.Revision>=0||id!="landeren-free-"+revision||channel!=Channel||platform!="win-x64"||schema<1||schema>Schema||!Version.TryParse(minimumClient,out var min)||min>Version.Parse(Revision)||!DateTimeOffset.TryParseExact(published,"yyyy-MM-dd'T'HH:mm:ss'Z'",System.Globalization.CultureInfo.InvariantCulture,System.Globalization.DateTimeStyles.AssumeUniversal,out _)||!OperatingSystem.IsWindowsVersionAtLeast(10,0,os)||os<10240||!Environment.Is64BitProcess)throw new InvalidDataException("Incompatible release, platform or schema");}
 internal static ReleaseInfo VerifyInstalled(string folder){var info=Open<ReleaseInfo>(Path.Combine(folder,"free-release.json"));Contract(info.Id,info.Revision,info.PublicVersion,info.Channel,info.PublishedUtc,info.Platform,info.HistorySchema,info.MinimumWindowsBuild,info.MinimumClientVersion);if(info.Purpose!="obdazo-free-install-v1"||info.Edition!="FREE"||info.Revision!=Revision||info.PublicVersion!=ProductVersion||info.Files.Length<2||info.Files.Length>256)throw new InvalidDataException("Release identity mismatch");var seen=new HashSet<string>(StringComparer.OrdinalIgnoreCase);
 foreach(var f in info.Files){if(!SafeName(f.Name)||!seen.Add(f.Name))throw new InvalidDataException("Invalid release path");var p=Path.Combine(folder,f.Name);if((File.GetAttributes(p)&FileAttributes.ReparsePoint)!=0)throw new InvalidDataException("Linked release file");using var s=File.Open(p,FileMode.Open,FileAccess.Read,FileShare.Read);VerifyBytes(s,f.Size,f.Sha256);}
 if(!seen.Contains("MakerWorldMonitor.exe")||!seen.Contains("QuavaNor.exe"))throw new InvalidDataException("Incomplete release");return info;}
 /// <summary>
 /// The installer name derives from the public version and the URL must be a fixed prefix plus that
 /// name, so a signed catalog cannot point elsewhere; size is capped at 512 MiB.
 /// </summary>
 internal static CatalogEntry Catalog(string file){var e=Open<CatalogEntry>(file);Contract(e.ReleaseId,e.Revision,e.PublicVersion,e.Channel,e.PublishedUtc,e.Platform,e.HistorySchema,e.MinimumWindowsBuild,e.MinimumClientVersion);if(e.Purpose!="obdazo-free-installer-v1"||!IsDigest(e.Sha256)||e.Size<1||e.Size>512L*1024*1024||e.Installer!="LandeRen_Setup_"+e.PublicVersion+"_FREE_x64.exe"||e.Url!="https://landeren.example/free/download/"+e.Installer)throw new InvalidDataException("Invalid installer receipt");return e;}
 /// <summary>
 /// Hashing reads from the stream's current position to its end, and each caller passes a freshly
 /// opened stream.
 /// </summary>
 internal static void VerifyBytes(Stream s,long size,string sha){if(!IsDigest(sha)||size<=0||size!=s.Length||!Convert.ToHexStringLower(SHA256.HashData(s)).Equals(sha,StringComparison.Ordinal))throw new InvalidDataException("Release content changed");}
}

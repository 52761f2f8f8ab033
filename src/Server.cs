/*
 * Serves files from a disk folder over HTTP on localhost. The constructor maps a virtual URL root
 * onto that folder, Start queues the first asynchronous accept, and each completed accept runs
 * Serve, which queues the next one before answering.
 */
namespace CalviTia.WebServerSample {

	using System;
	using System.IO;
	using System.Net;
	using System.Web;

	public class Server {

		private HttpListener _listener = new HttpListener();
		private string _virtRoot = null;
		private string _appPath = null;
		private string[] _defaultDocs = null;

		public Server(int port, string virtRoot, string appPath, string[] defaultDocs){
			// Forces a single trailing slash, so "/app" and "/app/" both become "/app/".
			_virtRoot = virtRoot.TrimEnd('/') + "/";
			_appPath = appPath;
			_defaultDocs = defaultDocs;
			_listener.Prefixes.Add("http://localhost:" + port + "/");
		}

		public void Start(){
			_listener.Start();
			_listener.BeginGetContext(this.Serve, null);
		}

		public void Stop(){
			_listener.Stop();
		}

		/// <summary>
		/// Answers one request with the file that its URL names under the virtual root; a folder
		/// gets the first of the default documents that it holds, anything else a 404.
		/// </summary>
		private void Serve(IAsyncResult result){
			HttpListenerContext ctx = null;
			try{
				ctx = _listener.EndGetContext(result);
				// Requeued before serving, so new requests are accepted while this one is handled.
				_listener.BeginGetContext(this.Serve, null);
			}catch(Exception){
				return;
			}
			try{
				string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath);
				string file = String.Empty;
				// The added "/" lets the bare root "/app" match as well as "/app/x".
				if ((path + "/").StartsWith(_virtRoot)){
					// For "/app/x", Substring(4) gives "/x", trimmed to "x" so Path.Combine keeps
					// the app folder.
					file = Path.Combine(_appPath, path.Substring(_virtRoot.Length - 1).TrimStart('/'));
				}
				if (Directory.Exists(file)){
					// The array order sets priority. If none exists, file stays a folder and gets
					// 404.
					foreach (string doc in _defaultDocs){
						if (File.Exists(Path.Combine(file, doc))){
							file = Path.Combine(file, doc);
							break;
						}
					}
				}
				if (File.Exists(file)){
					byte[] bytes = File.ReadAllBytes(file);
					ctx.Response.ContentType = MimeMapping.GetMimeMapping(file);
					ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				}else{
					ctx.Response.StatusCode = 404;
				}
			}catch(Exception){
			}
			// Runs even after a swallowed error, so every accepted request gets a response.
			ctx.Response.Close();
		}
	}
}

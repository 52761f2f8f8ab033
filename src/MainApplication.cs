/*
 * Runs a web server inside a Windows Forms message loop, configured from up to five positional
 * command-line arguments. Main builds CalviTiaWebServer, whose constructor fills static fields
 * from the arguments and applies defaults. Start then checks the directory, port and virtual root,
 * and creates and starts a Server. If Start fails, Main calls Stop and exits; otherwise
 * Application.Run keeps the process alive.
 */
namespace CalviTia.WebServerSample {

	using System;
	using System.Windows.Forms;
    using System.Text;
    using System.Security.Cryptography;


	public class MainApplication {
		public static void Main(String[] args) {
			CalviTiaWebServer srv = new CalviTiaWebServer(args);
			if (!srv.Start()) {
				srv.Stop();
				Application.Exit();
				return;
			}
			Application.Run();
		}
	}

	public class CalviTiaWebServer{

		private static string _appPath= null;
		private static string _portString  = null;
		private static string _virtRoot = null;
		private static string _defaultDocs = null;

		private static string _hash = null;
		private static string _check_hash = null;

		private Server _server = null;

		public CalviTiaWebServer(String[] args){

			this.ParseArgs(args);

			// Built from the local date and hour with no zero padding, so 2024-01-05 at 9 gives
			// "2024159" before the suffix, and the value changes every hour. It is stored but
			// never compared with _hash in this file.
			_check_hash = Convert.ToString(DateTime.Today.Year)+Convert.ToString(DateTime.Today.Month)+Convert.ToString(DateTime.Today.Day)+Convert.ToString(DateTime.Now.Hour)+"Human Profile";

			_check_hash=MD5(_check_hash);
		}

		private string MD5(string arg)
		{
			string pass =""; 

			// Hashes the ASCII bytes of the input and appends each byte as two lowercase hex
			// digits, giving 32 characters. Under ASCII encoding, non-ASCII characters become '?'
			// before hashing.
			byte[] hashedBytes = System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(arg));


			foreach (byte b in hashedBytes)
			{
				pass += b.ToString("x2");

			}

			return pass;


		}


		/// <summary>
		/// Arguments are read by position: app path, port, virtual root, default documents, hash.
		/// Missing ones get the defaults below. The fields are static, so a second instance
		/// overwrites them.
		/// </summary>
		private void ParseArgs(String[] args){

			try{
				if (args.Length>=1){
					_appPath=args[0];
				}
				if (args.Length>=2){
					_portString=args[1];
				}
				if (args.Length>=3){
					_virtRoot=args[2];
				}
				if (args.Length>=4){
					_defaultDocs=args[3];
				}
				if (args.Length>=5){
					_hash=args[4];
				}

			}catch(Exception){
			}

			if (_portString==null){
				_portString="8082";
			}
			if (_virtRoot==null){
				_virtRoot="/";
			}

			if (_appPath==null){
				_appPath="C:\\";
			}
			if (_hash==null){
				_hash=String.Empty;
			}
			if (_defaultDocs==null) {
				_defaultDocs=String.Empty;
			}
		}


		public bool Start(){
			if (_appPath.Length==0 || !System.IO.Directory.Exists(_appPath)){
				this.ShowError("Invalid Application Directory");
				Application.Exit();
				return false;
			}
			int port = -1;
			try{ 

				// A parse failure leaves port at -1, which the next check rejects. For example,
				// "abc" gives -1 and shows Invalid Port.
				port = Int32.Parse(_portString);
			}catch(Exception){ }

			if (port<=0){
				this.ShowError("BelnoRel dotNet Web Server failed to start. Invalid Port");
				return false;
			}
			if (_virtRoot.Length==0 || !_virtRoot.StartsWith("/")){
				this.ShowError("BelnoRel dotNet Web Server failed to start. Invalid Virtual Root");
				return false;
			}

			try{
				// Default documents are a pipe-separated list, so "index.html|default.htm" yields
				// two names. An empty string yields one empty entry.
				_server = new Server(port,_virtRoot,_appPath,_defaultDocs.Split("|".ToCharArray()));
				_server.Start();
			}catch(Exception){
				this.ShowError("BelnoRel dotNet Web Server failed to start listening on port "+port+".\r\n"+"Possible conflict with another Web Server on the same port.");
				return false;
			}
			return true;

			
		}

		public void Stop(){
			try{
				if (_server!=null){
					_server.Stop();
					// Clearing the field makes later Stop calls do nothing.
					_server = null;
				}
			}catch(Exception){
			}
		}

		private void ShowError(string err){

			MessageBox.Show(err,"CalviTia Web Server",MessageBoxButtons.OK,MessageBoxIcon.Error);

		}


	}


}

/*
 * Holds the endpoint and identity of an application server as a serializable settings object: IP
 * defaults to the first local address, port to 6543, ID to 0 and name to an empty string.
 */
using System;
using ESBasic.Network;

namespace ESFramework
{
	[Serializable]
	public class AppServerConfiguration
	{
		public string IP
		{
			get
			{
				return this.ip;
			}
			set
			{
				this.ip = value;
			}
		}

		public int Port
		{
			get
			{
				return this.port;
			}
			set
			{
				this.port = value;
			}
		}

		public int ApplicationServerID
		{
			get
			{
				return this.applicationServerID;
			}
			set
			{
				this.applicationServerID = value;
			}
		}

		public string ServerName
		{
			get
			{
				return this.serverName;
			}
			set
			{
				this.serverName = value;
			}
		}

		/// <summary>
		/// Runs on every construction, so each new instance queries the local interfaces even if IP
		/// is assigned afterwards.
		/// </summary>
		private string ip = NetHelper.GetFirstLocalIp().ToString();

		private int port = 6543;

		private int applicationServerID = 0;

		private string serverName = "";
	}
}

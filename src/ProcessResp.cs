/*
 * Validates a comma-separated status reply from a unit and passes its fields to VwForm for
 * storage. ParseReply requires exactly 17 fields, an "<LS" marker in the first field and a MAC
 * address with a fixed prefix. It then normalises both IP fields through IpAddressFixZeros and
 * calls CheckNewUnit, SaveUnit, SaveColors and SaveVersion in that order. GetIPMode separately
 * classifies a reply by its addressing keyword.
 */
using System;
using System.Text;

namespace StatusViewer
{
	public class ProcessResp
	{
		#region Properties
		public string MacAddress
		{
			get { return m_macAddress; }
			set { m_macAddress = value; }
		}

		public string IpAddress
		{
			get { return m_ipAddress; }
			set { m_ipAddress = value; }
		}

		public string AdapterIP
		{
			get { return m_adapterIP; }
			set { m_adapterIP = value; }
		}

		public string Dhcp
		{
			get { return m_dhcp; }
			set { m_dhcp = value; }
		}

		public string DeviceName
		{
			get { return m_deviceName; }
			set { m_deviceName = value; }
		}

		public string DeviceNumber
		{
			get { return m_deviceNumber; }
			set { m_deviceNumber = value; }
		}

		public string CurrentColor
		{
			get { return m_currentColor; }
			set { m_currentColor = value; }
		}

		public DateTime Timestamp
		{
			get { return m_timestamp; }
			set { m_timestamp = value; }
		}

		public string ColorRed
		{
			get { return m_colorRed; }
			set { m_colorRed = value; }
		}

		public string ColorGrn
		{
			get { return m_colorGrn; }
			set { m_colorGrn = value; }
		}

		public string ColorBlu
		{
			get { return m_colorBlu; }
			set { m_colorBlu = value; }
		}
		#endregion

		#region Member variables
		private string m_macAddress = string.Empty;
		private string m_ipAddress = string.Empty;
		private string m_adapterIP = string.Empty;
		private string m_dhcp = string.Empty;
		private string m_deviceName = string.Empty;
		private string m_deviceNumber = string.Empty;
		private string m_currentColor = string.Empty;
		private DateTime m_timestamp = DateTime.MinValue;
		private string m_colorRed = string.Empty;
		private string m_colorGrn = string.Empty;
		private string m_colorBlu = string.Empty;
		#endregion

		#region Constructor
		public ProcessResp()
		{
		
		}
		#endregion

		#region Public Methods
		public bool ParseReply( string mode, string usReply )
		{
			string colorRed, colorGrn, colorBlu, dhcp, adapterIP, macAddress, deviceName, version, currentColor, ipAddress;
			int leadChars = 0;

			var token = usReply.Split(new string[] { ","}, StringSplitOptions.None);

			// Any other field count rejects the reply before anything is saved.
			if( token.Length != 17 )
			{
				return false;
			}
			
			if( token[0].Contains("<LS") )
			{
				// The device name is the text before "<", so "Unit5<LS" gives "Unit5".
				leadChars = token[0].IndexOf( "<" );
				macAddress = token[6].ToUpper();

				// The comparison is case-sensitive, so the MAC is upper-cased first.
				if( !(macAddress.Contains("00:14:C8:20:")) )
				{
					return false;
				}
				adapterIP = IpAddressFixZeros( token[5], false);
				ipAddress = IpAddressFixZeros( token[7], false);
				dhcp = token[1]; 
				version = token[2];
				deviceName = token[0].Substring(0, leadChars);
				if (mode == "serial")
				{
					// In serial mode the first three characters are dropped instead, so "<LSUnit5"
					// gives "Unit5".
					deviceName = token[0].Substring(3, token[0].Length - 3);
				}
				currentColor = token[12];
				colorRed = token[9];
				colorGrn = token[10];
				colorBlu = token[11];

				// The unit must be checked and saved before its colours and version are stored
				// against the same MAC.
				VwForm form = new VwForm();
				form.CheckNewUnit( macAddress );
				form.SaveUnit( mode, dhcp, adapterIP, ipAddress, macAddress, deviceName );
				VwForm.SaveColors( macAddress, currentColor, colorRed, colorGrn, colorBlu );
				VwForm.SaveVersion( macAddress, version );

				return true;
			}

			return false;
		}
		
		public int GetIPMode( string Reply )
		{
			// STATIC is tested first, so a reply containing both keywords returns 1.
			if( Reply.Contains( "STATIC" ) )
				return 1;

			if( Reply.Contains( "DHCP" ) )
				return 2;

			return 0;
		}

		public string IpAddressFixZeros( string ipAddr, bool addZeros )
		{
			//returns zero-filled ipAddr
			//or empty string if malformed
			StringBuilder sb = new StringBuilder();
			
			try
			{
				if( string.IsNullOrEmpty( ipAddr ) )
				{
					return string.Empty;
				}

				var octs = ipAddr.Split(new string[] { "."}, StringSplitOptions.None);
			

			
				//I'm including the 2nd || clause below as extra validation
				if( ( octs.Length != 4 ) || ( ipAddr.EndsWith(".") ) )
				{
					return string.Empty;
				}

				for( int i = 0; i < octs.Length; i++ )
				{
					// Non-numeric octets throw here and the catch returns an empty string. Numbers
					// above 255 are not rejected.
					int j = int.Parse( octs[i] );

					if( j < 100 & addZeros )
					{
						// Pads to three digits, so 5 becomes "005". Values of 100 or more are
						// appended unchanged.
						sb.Append( j.ToString( "D3" ) );
					}
					else
					{
						sb.Append( j.ToString() );
					}
					
					if( i < octs.Length - 1 )
					{
						sb.Append( "." );
					}

				}
			}
			catch( Exception )
			{
				sb.Clear();
			}
			return sb.ToString();
		} //eof IpAddressFixZeros()
		#endregion

	} // eof class
} // eof namespace

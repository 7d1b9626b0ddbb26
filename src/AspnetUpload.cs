using System;
using System.Collections;
using System.Reflection;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;

namespace Sellafen.Web.Controls.Upload
{
	public class AspnetUpload
	{
		private string UploadFolderName ()
		{
			Assembly assembly = typeof (AspnetUpload).Assembly;
			Version version = assembly.GetName ().Version;
			/* Get the Application Path */
			String path = HttpContext.Current.Request.ApplicationPath;

			if (!path.EndsWith ("/"))
			{
				path += "/";
			}

			String uploadPath =  path + "AspnetUpload" + version.Major + "_" + version.Minor + "/";

			return uploadPath;
		}

		private string UploadVariableFolderName ()
		{
			Assembly assembly = typeof (AspnetUpload).Assembly;
			Version version = assembly.GetName ().Version;
			/* Get the Application Path */
			String path = HttpContext.Current.Request.ApplicationPath;
			while (!path.EndsWith ("/"))
			{
				path += "/";
			}

			String uploadPath =  path + "AspnetUpload" + version.Major + "_" + version.Minor + "/{0}/";

			return uploadPath;
		}

		private string strScript = @"<script language=""jscript"">function AspnetUpload_onClick(obj){window.open(obj.href+ ""&doNTFun=1&pmf1oY=le"" +obj.getAttribute(""pmf1oY""),""AspnetUpload_Win""+obj.getAttribute(""pmf1oY""),""dependent=yes,help=no,status=no,toolbar=no,width=720,height=430"");return false;}</script>";
		private string strModelessScript = @"<script language=""jscript"">function AspnetUpload_onClick(obj){window.showModelessDialog(obj.href+ ""&doNTFun=1&pmf1oY=le"" +obj.getAttribute(""pmf1oY""),""AspnetUpload_Win"" + obj.getAttribute(""pmf1oY""),""help: no; toolbar=no; status:no;status=no;dialogheight:400px;dialogwidth:720px"");return false;}</script>";
		private string uploadID = String.Empty;
		private bool supportsModeless = false;
		private string uploadFolder = String.Empty;
		private int maxRequestLength = -1;

		public string UploadFolder
		{
			set 
			{
				if (!System.IO.Path.IsPathRooted (value))
				{
					throw new Exception ("Please provide a absolute (full) path");
				}
				
				if (!System.IO.Directory.Exists (value))
				{
					throw new System.IO.DirectoryNotFoundException ();
				}

				uploadFolder = value;
			}
		}

		public int MaxRequestLength
		{
			set 
			{
				if (value <= 0)
					throw new Exception ("value must be more then Zero (0)");

				maxRequestLength = value;
			}
		}

		public string UploadID 
		{
			get
			{
				if (uploadID == String.Empty)
					throw new NullReferenceException ("Please call RegisterProgressBar () to set an UploadID before calling this event.");

				return uploadID;
			}
		}

		public AspnetUpload ()
		{
			if (String.Compare (HttpContext.Current.Request.Browser.Browser, "IE", true) == 0)
			if (Convert.ToInt16 (HttpContext.Current.Request.Browser.MajorVersion) > 4)
				supportsModeless = true;
			if (HttpContext.Current.Handler != null)
				if (HttpContext.Current.Handler is Page)
				{
					Page page = (Page)HttpContext.Current.Handler;
					page.PreRender += new EventHandler (AspnetUpload_PreRender);
					page.Unload += new EventHandler (AspnetUpload_Unload);
				}
		}

		#region Load Support File From Local Disk
		internal void ExtractScriptResource ()
		{
			Assembly assembly = typeof (AspnetUpload).Assembly;
			Version version = assembly.GetName ().Version;
			string strFolderPath = System.IO.Path.Combine (HttpContext.Current.Request.PhysicalApplicationPath, "AspnetUpload" + version.Major + "_" + version.Minor);
			
			if (!System.IO.Directory.Exists (strFolderPath))
			{
				System.IO.Directory.CreateDirectory (strFolderPath);
			}

			strFolderPath = System.IO.Path.Combine (strFolderPath, "AspnetUploadV1.1.dll");

			if (!System.IO.File.Exists (strFolderPath))
			{
				Stream s = assembly.GetManifestResourceStream (typeof (AspnetUpload), "AspnetUploadV1.1.dll");
				byte[] data = new byte[s.Length];
				s.Read(data, 0, data.Length);
				s.Close();

				FileStream fs = new FileStream (strFolderPath, FileMode.Create, FileAccess.Write);
				fs.Write(data, 0, data.Length);
				fs.Flush();
			
				fs.Close();

			}
		}
		#endregion

		#region Register Normal Modal ProgressBar Methods
		/// <summary>
		/// Creates a new UploadID without attaching the progress bar to a button.
		/// </summary>
		public void RegisterProgressBar ()
		{
			this.uploadID = Guid.NewGuid ().ToString ();
		}

		/// <summary>
		/// Register Normal Modal ProgressBar Method (Attaches to Button.)
		/// </summary>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		public void RegisterProgressBar (Button ButtonToUpload)
		{
			ExtractScriptResource ();
			this.uploadID = Guid.NewGuid ().ToString ();

			Page pg = (Page)HttpContext.Current.Handler;

			if (ButtonToUpload != null)
			{
				if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
				{
					pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", strScript);
				}
				System.Text.StringBuilder sbr = new StringBuilder ();
				sbr.Append ("if(typeof(Page_ClientValidate) == 'function' && !Page_ClientValidate())return false;" );
				sbr.Append ("window.open (\"");
				sbr.Append (UploadFolderName ());
				sbr.Append ("UploadStatus.aspx?UploadID=");
				sbr.Append (this.uploadID);
				sbr.Append ("\", 'UploadWindow', 'dependent=yes,help=no,status=no,toolbar=no,width=720,height=430');");				
				sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));
				ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
			}			
		}

		/// <summary>
		/// Register Normal ProgressBar Method (Attaches to LinkButton.)
		/// </summary>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		public void RegisterProgressBar (LinkButton ButtonToUpload)
		{
			ExtractScriptResource ();
			this.uploadID = Guid.NewGuid ().ToString ();

			Page pg = (Page)HttpContext.Current.Handler;

			if (ButtonToUpload != null)
			{
				if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
				{
					pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", strScript);
				}				
				StringBuilder sbr = new StringBuilder ();
				sbr.Append ("if(typeof(Page_ClientValidate) == 'function' && !Page_ClientValidate())return false;" );

				sbr.Append ("window.open (\"");
				sbr.Append (UploadFolderName ());
				sbr.Append ("UploadStatus.aspx?UploadID=");
				sbr.Append (this.uploadID);
				sbr.Append ("\", 'UploadWindow', 'dependent=yes,help=no,status=no,toolbar=no,width=720,height=430');");

				sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));

				ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
			}			
		}

		/// <summary>
		/// Register Normal Modal ProgressBar Method (Attaches to ImageButton.)
		/// </summary>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		public void RegisterProgressBar (ImageButton ButtonToUpload)
		{
			ExtractScriptResource ();
			
			this.uploadID = Guid.NewGuid ().ToString ();

			Page pg = (Page)HttpContext.Current.Handler;

			if (ButtonToUpload != null)
			{
				if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
				{
					pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", strScript);
				}				
				StringBuilder sbr = new StringBuilder ();
				sbr.Append ("if(typeof(Page_ClientValidate) == 'function' && !Page_ClientValidate())return false;" );
				sbr.Append ("window.open (\"");
				sbr.Append (UploadFolderName ());
				sbr.Append ("UploadStatus.aspx?UploadID=");
				sbr.Append (this.uploadID);
				sbr.Append ("\", 'UploadWindow', 'dependent=yes,help=no,status=no,toolbar=no,width=720,height=430');");			
				sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));

				ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
			}			
		}

		/// <summary>
		/// Register Normal Modal ProgressBar Method (Attaches to Button.)
		/// </summary>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		/// <param name="validateFunction">just write the function name. `required if you have client side validation fnction.`</param>
		public void RegisterProgressBar (Button ButtonToUpload, String validateFunction)
		{
			ExtractScriptResource ();
			
			this.uploadID = Guid.NewGuid ().ToString ();

			Page pg = (Page)HttpContext.Current.Handler;

			if (ButtonToUpload != null)
			{
				if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
				{
					pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", this.strScript);
				}
				
				StringBuilder sbr = new StringBuilder ();
				sbr.Append ("if(typeof(Page_ClientValidate) == 'function' && !Page_ClientValidate())return false;" );

				sbr.Append ("VelriRaValidator=");
				sbr.Append (validateFunction);
				sbr.Append ("();");
				sbr.Append ("if(VelriRaValidator == false)return false;");

				sbr.Append ("window.open (\"");
				sbr.Append (UploadFolderName ());
				sbr.Append ("UploadStatus.aspx?UploadID=");
				sbr.Append (this.uploadID);
				sbr.Append ("\", 'UploadWindow', 'dependent=yes,help=no,status=no,toolbar=no,width=720,height=430');");
			
				sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));

				ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
			}			
		}

		/// <summary>
		/// Register Normal ProgressBar Method (Attaches to LinkButton.)
		/// </summary>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		/// <param name="validateFunction">just write the function name. `required if you have client side validation fnction.`</param>
		public void RegisterProgressBar (LinkButton ButtonToUpload, String validateFunction)
		{
			ExtractScriptResource ();
			
			this.uploadID = Guid.NewGuid ().ToString ();

			Page pg = (Page)HttpContext.Current.Handler;

			if (ButtonToUpload != null)
			{
				if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
				{
					pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", this.strScript);
				}

				StringBuilder sbr = new StringBuilder ();
				sbr.Append ("if(typeof(Page_ClientValidate) == 'function' && !Page_ClientValidate())return false;" );

				sbr.Append ("VelriRaValidator=");
				sbr.Append (validateFunction);
				sbr.Append ("();");
				sbr.Append ("if(VelriRaValidator == false)return false;");

				sbr.Append ("window.open (\"");
				sbr.Append (UploadFolderName ());
				sbr.Append ("UploadStatus.aspx?UploadID=");
				sbr.Append (this.uploadID);
				sbr.Append ("\", 'UploadWindow', 'dependent=yes,help=no,status=no,toolbar=no,width=720,height=430');");

				sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));

				ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
			}			
		}

		/// <summary>
		/// Register Normal Modal ProgressBar Method (Attaches to ImageButton.)
		/// </summary>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		/// <param name="validateFunction">just write the function name. `required if you have client side validation fnction.`</param>
		public void RegisterProgressBar (ImageButton ButtonToUpload, String validateFunction)
		{
			ExtractScriptResource ();
			
			this.uploadID = Guid.NewGuid ().ToString ();

			Page pg = (Page)HttpContext.Current.Handler;

			if (ButtonToUpload != null)
			{
				if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
				{
					pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", this.strScript);
				}
				StringBuilder sbr = new StringBuilder ();
				sbr.Append ("if(typeof(Page_ClientValidate) == 'function' && !Page_ClientValidate())return false;" );				

				sbr.Append ("VelriRaValidator=");
				sbr.Append (validateFunction);
				sbr.Append ("();");
				sbr.Append ("if(VelriRaValidator == false)return false;");

				sbr.Append ("window.open (\"");
				sbr.Append (UploadFolderName ());
				sbr.Append ("UploadStatus.aspx?UploadID=");
				sbr.Append (this.uploadID);
				sbr.Append ("\", 'UploadWindow', 'dependent=yes,help=no,status=no,toolbar=no,width=720,height=430');");

				sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));
				
				ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());		
			}			
		}

		/// <summary>
		///  Register Normal ProgressBar Method (Attaches to Button.)
		/// </summary>
		/// <param name="ProgressBarUrl">
		/// Register ProgressBar Method for Dynamic Files.
		///	Create a new .aspx file like UploadStatus.aspx and pass its path as ProgressBarUrl.</param>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		public void RegisterProgressBar (string ProgressBarUrl, System.Web.UI.WebControls.Button ButtonToUpload)
		{
			this.uploadID = Guid.NewGuid().ToString();

			Page pg = (Page)HttpContext.Current.Handler;

			if (ButtonToUpload != null)
			{
				if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
				{
					pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", this.strScript);
				}

				StringBuilder sbr = new StringBuilder ();
				sbr.Append ("window.open (\"");
				sbr.Append (ProgressBarUrl);
				sbr.Append ("?UploadID=");
				sbr.Append (this.uploadID);
				sbr.Append ("\", 'UploadWindow', 'dependent=yes,help=no,status=no,toolbar=no,width=720,height=430');");
				sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));

				ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
			}			
		}

		/// <summary>
		///  Register Normal ProgressBar Method (Attaches to LinkButton.)
		/// </summary>
		/// <param name="ProgressBarUrl">
		/// Register ProgressBar Method for Dynamic Files.
		///	Create a new .aspx file like UploadStatus.aspx and pass its path as ProgressBarUrl.</param>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		public void RegisterProgressBar (string ProgressBarUrl, System.Web.UI.WebControls.LinkButton ButtonToUpload)
		{
			this.uploadID = Guid.NewGuid().ToString();

			Page pg = (Page)HttpContext.Current.Handler;

			if (ButtonToUpload != null)
			{
				if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
				{
					pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", strScript);
				}

				StringBuilder sbr = new StringBuilder ();
				sbr.Append ("window.open (\"");
				sbr.Append (ProgressBarUrl);
				sbr.Append ("?UploadID=");
				sbr.Append (this.uploadID);
				sbr.Append ("\", 'UploadWindow', 'dependent=yes,help=no,status=no,toolbar=no,width=720,height=430');");

				sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));

				ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
			}
		}

		/// <summary>
		///  Register Normal ProgressBar Method (Attaches to ImageButton.)
		/// </summary>
		/// <param name="ProgressBarUrl">
		/// Register ProgressBar Method for Dynamic Files.
		///	Create a new .aspx file like UploadStatus.aspx and pass its path as ProgressBarUrl.</param>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		public void RegisterProgressBar (string ProgressBarUrl, System.Web.UI.WebControls.ImageButton ButtonToUpload)
		{
			this.uploadID = Guid.NewGuid().ToString();

			Page pg = (Page)HttpContext.Current.Handler;

			if (ButtonToUpload != null)
			{
				if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
				{
					pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", this.strScript);
				}

				StringBuilder sbr = new StringBuilder ();
				sbr.Append ("window.open (\"");
				sbr.Append (ProgressBarUrl);
				sbr.Append ("?UploadID=");
				sbr.Append (this.uploadID);
				sbr.Append ("\", 'UploadWindow', 'dependent=yes,help=no,status=no,toolbar=no,width=720,height=430');");
			
				sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));

				ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
			}
		}

		/// <summary>
		///  Register Normal ProgressBar Method (Attaches to Button.)
		/// </summary>
		/// <param name="ProgressBarUrl">
		/// Register ProgressBar Method for Dynamic Files.
		///	Create a new .aspx file like UploadStatus.aspx and pass its path as ProgressBarUrl.</param>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		/// <param name="validateFunction">just write the function name. `required if you have client side validation fnction.`</param>
		public void RegisterProgressBar (string ProgressBarUrl, System.Web.UI.WebControls.Button ButtonToUpload, String validateFunction)
		{
			this.uploadID = Guid.NewGuid().ToString();

			Page pg = (Page)HttpContext.Current.Handler;

			if (ButtonToUpload != null)
			{
				if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
				{
					pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", strScript);
				}				

				StringBuilder sbr = new StringBuilder ();
				sbr.Append ("VelriRaValidator=");
				sbr.Append (validateFunction);
				sbr.Append ("();");
				sbr.Append ("if(VelriRaValidator == false)return false;");

				sbr.Append ("window.open (\"");
				sbr.Append (ProgressBarUrl);
				sbr.Append ("?UploadID=");
				sbr.Append (this.uploadID);
				sbr.Append ("\", 'UploadWindow', 'dependent=yes,help=no,status=no,toolbar=no,width=720,height=430');");

				sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));

				ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
			}			
		}

		/// <summary>
		///  Register Normal ProgressBar Method (Attaches to LinkButton.)
		/// </summary>
		/// <param name="ProgressBarUrl">
		/// Register ProgressBar Method for Dynamic Files.
		///	Create a new .aspx file like UploadStatus.aspx and pass its path as ProgressBarUrl.</param>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		/// <param name="validateFunction">just write the function name. `required if you have client side validation fnction.`</param>
		public void RegisterProgressBar (string ProgressBarUrl, System.Web.UI.WebControls.LinkButton ButtonToUpload, String validateFunction)
		{
			this.uploadID = Guid.NewGuid().ToString();

			Page pg = (Page)HttpContext.Current.Handler;

			if (ButtonToUpload != null)
			{
				if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
				{
					pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", strScript);
				}

				StringBuilder sbr = new StringBuilder ();
				sbr.Append ("VelriRaValidator=");
				sbr.Append (validateFunction);
				sbr.Append ("();");
				sbr.Append ("if(VelriRaValidator == false)return false;");

				sbr.Append ("window.open (\"");
				sbr.Append (ProgressBarUrl);
				sbr.Append ("?UploadID=");
				sbr.Append (this.uploadID);
				sbr.Append ("\", 'UploadWindow', 'dependent=yes,help=no,status=no,toolbar=no,width=720,height=430');");

				sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));

				ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
			}
		}

		/// <summary>
		///  Register Normal ProgressBar Method (Attaches to ImageButton.)
		/// </summary>
		/// <param name="ProgressBarUrl">
		/// Register ProgressBar Method for Dynamic Files.
		///	Create a new .aspx file like UploadStatus.aspx and pass its path as ProgressBarUrl.</param>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		/// <param name="validateFunction">just write the function name. `required if you have client side validation fnction.`</param>
		public void RegisterProgressBar (string ProgressBarUrl, System.Web.UI.WebControls.ImageButton ButtonToUpload, String validateFunction)
		{
			this.uploadID = Guid.NewGuid().ToString();

			Page pg = (Page)HttpContext.Current.Handler;

			if (ButtonToUpload != null)
			{
				if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
				{
					pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", strScript);
				}
				StringBuilder sbr = new StringBuilder ();
				sbr.Append ("VelriRaValidator=");
				sbr.Append (validateFunction);
				sbr.Append ("();");
				sbr.Append ("if(VelriRaValidator == false)return false;");

				sbr.Append ("window.open (\"");
				sbr.Append (ProgressBarUrl);
				sbr.Append ("?UploadID=");
				sbr.Append (this.uploadID);
				sbr.Append ("\", 'UploadWindow', 'dependent=yes,help=no,status=no,toolbar=no,width=720,height=430');");

				sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));
				
				ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
			}
		}
		#endregion

		#region Register Modeless ProgressBar Methods		
		/// <summary>
		/// Register Modeless Modal ProgressBar Method (Attaches to Button.) *IE ONLY - Netscape users see RegisterProgressBar Methods*
		/// </summary>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		public void RegisterModelessProgressBar (System.Web.UI.WebControls.Button ButtonToUpload)
		{
			ExtractScriptResource ();

			if (this.supportsModeless)
			{
				this.uploadID = Guid.NewGuid().ToString();

				Page pg = (Page)HttpContext.Current.Handler;

				if (ButtonToUpload != null)
				{
					if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
					{
						pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", strModelessScript);
					}

					StringBuilder sbr = new StringBuilder ();
					sbr.Append ("if(typeof(Page_ClientValidate) == 'function' && !Page_ClientValidate())return false;" );
					sbr.Append ("showModelessDialog (\"");
					sbr.Append (UploadFolderName ());
					sbr.Append ("UploadStatus.aspx?UploadID=");
					sbr.Append (this.uploadID);
					sbr.Append ("\", window,\"help: no; toolbar=no; status=no; status:no; dialogHeight:400px; dialogWidth:720px\");");

					sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));

					ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
				}
			}
			else
			{
				RegisterProgressBar (UploadFolderName () + "UploadStatus.aspx", ButtonToUpload);
			}
		}

		/// <summary>
		/// Register Modeless ProgressBar Method (Attaches to LinkButton.) *IE ONLY - Netscape users see RegisterProgressBar Methods*
		/// </summary>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		public void RegisterModelessProgressBar (System.Web.UI.WebControls.LinkButton ButtonToUpload)
		{
			ExtractScriptResource ();

			if (this.supportsModeless)
			{
				this.uploadID = Guid.NewGuid().ToString();

				Page pg = (Page)HttpContext.Current.Handler;

				if (ButtonToUpload != null)
				{
					if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
					{
						pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", this.strModelessScript);
					}

					StringBuilder sbr = new StringBuilder ();
					sbr.Append ("showModelessDialog (\"");
					sbr.Append (UploadFolderName ());
					sbr.Append ("UploadStatus.aspx?UploadID=");
					sbr.Append (this.uploadID);
					sbr.Append ("\", window,\"help: no; toolbar=no; status=no; status:no; dialogHeight:400px; dialogWidth:720px\");" );

					sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));

					ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
				}
			}
			else
			{
				RegisterProgressBar (UploadFolderName () + "UploadStatus.aspx", ButtonToUpload);
			}
		}

		/// <summary>
		/// Register Modeless Modal ProgressBar Method (Attaches to ImageButton.) *IE ONLY - Netscape users see RegisterProgressBar Methods*
		/// </summary>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		public void RegisterModelessProgressBar (System.Web.UI.WebControls.ImageButton ButtonToUpload)
		{
			ExtractScriptResource ();

			if (this.supportsModeless)
			{
				this.uploadID = Guid.NewGuid().ToString();

				Page pg = (Page)HttpContext.Current.Handler;

				if (ButtonToUpload != null)
				{
					if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
					{
						pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", this.strModelessScript);
					}

					StringBuilder sbr = new StringBuilder ();
					sbr.Append ("showModelessDialog (\"");
					sbr.Append (UploadFolderName ());
					sbr.Append ("UploadStatus.aspx?UploadID=");
					sbr.Append (this.uploadID);
					sbr.Append ("\", window,\"help: no; toolbar=no; status=no; status:no; dialogHeight:400px; dialogWidth:720px\");" );

					sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));

					ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
				}
			}
			else
			{
				RegisterProgressBar (UploadFolderName () + "UploadStatus.aspx", ButtonToUpload);
			}
		}

		/// <summary>
		/// Register Modeless Modal ProgressBar Method (Attaches to Button.) *IE ONLY - Netscape users see RegisterProgressBar Methods*
		/// </summary>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		/// <param name="validateFunction">just write the function name. `required if you have client side validation fnction.`</param>
		public void RegisterModelessProgressBar (System.Web.UI.WebControls.Button ButtonToUpload, String validateFunction)
		{
			ExtractScriptResource ();

			if (this.supportsModeless)
			{
				this.uploadID = Guid.NewGuid().ToString();

				Page pg = (Page)HttpContext.Current.Handler;

				if (ButtonToUpload != null)
				{
					if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
					{
						pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", this.strModelessScript);
					}				

					StringBuilder sbr = new StringBuilder ();
					sbr.Append ("if(typeof(Page_ClientValidate) == 'function' && !Page_ClientValidate())return false;" );

					sbr.Append ("VelriRaValidator=");
					sbr.Append (validateFunction);
					sbr.Append ("();");
					sbr.Append ("if(VelriRaValidator == false)return false;");

					sbr.Append ("showModelessDialog (\"");
					sbr.Append (UploadFolderName ());
					sbr.Append ("UploadStatus.aspx?UploadID=");
					sbr.Append (this.uploadID);
					sbr.Append ("\", window,\"help: no; toolbar=no; status=no; status:no; dialogHeight:400px; dialogWidth:720px\");" );

					sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));

					ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
				}
			}
			else
			{
				RegisterProgressBar (UploadFolderName () + "UploadStatus.aspx", ButtonToUpload, validateFunction);
			}
		}

		/// <summary>
		/// Register Modeless ProgressBar Method (Attaches to LinkButton.) *IE ONLY - Netscape users see RegisterProgressBar Methods*
		/// </summary>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		/// <param name="validateFunction">just write the function name. `required if you have client side validation fnction.`</param>
		public void RegisterModelessProgressBar (System.Web.UI.WebControls.LinkButton ButtonToUpload, String validateFunction)
		{
			ExtractScriptResource ();

			if (this.supportsModeless)
			{
				this.uploadID = Guid.NewGuid().ToString();

				Page pg = (Page)HttpContext.Current.Handler;

				if (ButtonToUpload != null)
				{
					if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
					{
						pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", this.strModelessScript);
					}

					StringBuilder sbr = new StringBuilder ();
					sbr.Append ("if(typeof(Page_ClientValidate) == 'function' && !Page_ClientValidate())return false;" );

					sbr.Append ("VelriRaValidator=");
					sbr.Append (validateFunction);
					sbr.Append ("();");
					sbr.Append ("if(VelriRaValidator == false)return false;");

					sbr.Append ("showModelessDialog (\"");
					sbr.Append (UploadFolderName ());
					sbr.Append ("UploadStatus.aspx?UploadID=");
					sbr.Append (this.uploadID);
					sbr.Append ("\", window,\"help: no; toolbar=no; status=no; status:no; dialogHeight:400px; dialogWidth:720px\");" );

					sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));

					ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
				}
			}
			else
			{
				RegisterProgressBar (UploadFolderName () + "UploadStatus.aspx", ButtonToUpload, validateFunction);
			}
		}

		/// <summary>
		/// Register Modeless Modal ProgressBar Method (Attaches to ImageButton.) *IE ONLY - Netscape users see RegisterProgressBar Methods*
		/// </summary>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		/// <param name="validateFunction">just write the function name. `required if you have client side validation fnction.`</param>
		public void RegisterModelessProgressBar (System.Web.UI.WebControls.ImageButton ButtonToUpload, String validateFunction)
		{
			ExtractScriptResource ();

			if (this.supportsModeless)
			{
				this.uploadID = Guid.NewGuid().ToString();

				Page pg = (Page)HttpContext.Current.Handler;

				if (ButtonToUpload != null)
				{
					if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
					{
						pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", this.strModelessScript);
					}
					
					StringBuilder sbr = new StringBuilder ();
					sbr.Append ("if(typeof(Page_ClientValidate) == 'function' && !Page_ClientValidate())return false;" );

					sbr.Append ("VelriRaValidator=");
					sbr.Append (validateFunction);
					sbr.Append ("();");
					sbr.Append ("if(VelriRaValidator == false)return false;");

					sbr.Append ("showModelessDialog (\"");
					sbr.Append (UploadFolderName ());
					sbr.Append ("UploadStatus.aspx?UploadID=");
					sbr.Append (this.uploadID);
					sbr.Append ("\", window,\"help: no; toolbar=no; status=no; status:no; dialogHeight:400px; dialogWidth:720px\");" );

					sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));
				
					ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
				}
			}
			else
			{
				RegisterProgressBar (UploadFolderName () + "UploadStatus.aspx", ButtonToUpload, validateFunction);
			}
		}

		/// <summary>
		/// Register Modeless ProgressBar Method (Attaches to Button.) *IE ONLY - Netscape users see RegisterProgressBar Methods*
		/// </summary>
		/// <param name="ProgressBarUrl">
		/// Register ProgressBar Method for Dynamic Files.
		///	Create a new .aspx file like UploadStatus.aspx and pass its path as ProgressBarUrl.</param>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		public void RegisterModelessProgressBar (string ProgressBarUrl, System.Web.UI.WebControls.Button ButtonToUpload)
		{
			if (this.supportsModeless)
			{
				this.uploadID = Guid.NewGuid().ToString();

				Page pg = (Page)HttpContext.Current.Handler;

				if (ButtonToUpload != null)
				{
					if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
					{
						pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", this.strModelessScript);
					}

					StringBuilder sbr = new StringBuilder ();
					sbr.Append ("showModelessDialog (\"");
					sbr.Append (ProgressBarUrl);
					sbr.Append ("?UploadID=");
					sbr.Append (this.uploadID);
					sbr.Append ("\", window,\"help: no; toolbar=no; status=no; status:no; dialogHeight:400px; dialogWidth:720px\");");
					
					sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));

					ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
				}
			}
			else
			{
				RegisterProgressBar (ProgressBarUrl, ButtonToUpload);
			}
		}

		/// <summary>
		/// Register Modeless ProgressBar Method (Attaches to LinkButton.) *IE ONLY - Netscape users see RegisterProgressBar Methods*
		/// </summary>
		/// <param name="ProgressBarUrl">
		/// Register ProgressBar Method for Dynamic Files.
		///	Create a new .aspx file like UploadStatus.aspx and pass its path as ProgressBarUrl.</param>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		public void RegisterModelessProgressBar (string ProgressBarUrl, System.Web.UI.WebControls.LinkButton ButtonToUpload)
		{
			if (this.supportsModeless)
			{
				this.uploadID = Guid.NewGuid().ToString();

				Page pg = (Page)HttpContext.Current.Handler;

				if (ButtonToUpload != null)
				{
					if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
					{
						pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", this.strModelessScript);
					}

					StringBuilder sbr = new StringBuilder ();
					sbr.Append ("showModelessDialog (\"");
					sbr.Append (ProgressBarUrl);
					sbr.Append ("?UploadID=");
					sbr.Append (this.uploadID);
					sbr.Append ("\", window,\"help: no; toolbar=no; status=no; status:no; dialogHeight:400px; dialogWidth:720px\");" );
					sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));

					ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
				}
			}
			else
			{
				RegisterProgressBar (ProgressBarUrl, ButtonToUpload);
			}
		}
		/// <summary>
		/// Register Modeless ProgressBar Method (Attaches to ImageButton.) *IE ONLY - Netscape users see RegisterProgressBar Methods*
		/// </summary>
		/// <param name="ProgressBarUrl">
		/// Register ProgressBar Method for Dynamic Files.
		///	Create a new .aspx file like UploadStatus.aspx and pass its path as ProgressBarUrl.</param>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		public void RegisterModelessProgressBar (string ProgressBarUrl, System.Web.UI.WebControls.ImageButton ButtonToUpload)
		{
			if (this.supportsModeless)
			{
				this.uploadID = Guid.NewGuid().ToString();

				Page pg = (Page)HttpContext.Current.Handler;

				if (ButtonToUpload != null)
				{
					if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
					{
						pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", this.strModelessScript);
					}
					
					StringBuilder sbr = new StringBuilder ();
					sbr.Append ("showModelessDialog (\"");
					sbr.Append (ProgressBarUrl);
					sbr.Append ("?UploadID=");
					sbr.Append (this.uploadID);
					sbr.Append ("\", window,\"help: no; toolbar=no; status=no; status:no; dialogHeight:400px; dialogWidth:720px\");" );			
					sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));

					ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
				}
			}
			else
			{
				RegisterProgressBar (ProgressBarUrl, ButtonToUpload);
			}
		}

		/// <summary>
		///  Register Modeless ProgressBar Method (Attaches to Button.)  *IE ONLY - Netscape users see RegisterProgressBar Methods*
		/// </summary>
		/// <param name="ProgressBarUrl">
		/// Register ProgressBar Method for Dynamic Files.
		///	Create a new .aspx file like UploadStatus.aspx and pass its path as ProgressBarUrl.</param>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		/// <param name="validateFunction">just write the function name. `required if you have client side validation fnction.`</param>
		public void RegisterModelessProgressBar (string ProgressBarUrl, System.Web.UI.WebControls.Button ButtonToUpload, String validateFunction)
		{
			if (this.supportsModeless)
			{
				this.uploadID = Guid.NewGuid().ToString();

				Page pg = (Page)HttpContext.Current.Handler;

				if (ButtonToUpload != null)
				{
					if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
					{
						pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", this.strModelessScript);
					}

					StringBuilder sbr = new StringBuilder ();
					sbr.Append ("if(typeof(Page_ClientValidate) == 'function' && !Page_ClientValidate())return false;" );

					sbr.Append ("VelriRaValidator=");
					sbr.Append (validateFunction);
					sbr.Append ("();");
					sbr.Append ("if(VelriRaValidator == false)return false;");

					sbr.Append ("showModelessDialog (\"");
					sbr.Append (ProgressBarUrl);
					sbr.Append ("?UploadID=");
					sbr.Append (this.uploadID);
					sbr.Append ("\", window,\"help: no; toolbar=no; status=no; status:no; dialogHeight:400px; dialogWidth:720px\");");

					sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));

					ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
				}
			}
			else
			{
				RegisterProgressBar (ProgressBarUrl, ButtonToUpload, validateFunction);
			}
		}

		/// <summary>
		/// Register Modeless ProgressBar Method (Attaches to LinkButton.) *IE ONLY - Netscape users see RegisterProgressBar Methods*
		/// </summary>
		/// <param name="ProgressBarUrl">
		/// Register ProgressBar Method for Dynamic Files.
		///	Create a new .aspx file like UploadStatus.aspx and pass its path as ProgressBarUrl.</param>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		/// <param name="validateFunction">just write the function name. `required if you have client side validation fnction.`</param>
		public void RegisterModelessProgressBar (string ProgressBarUrl, System.Web.UI.WebControls.LinkButton ButtonToUpload, String validateFunction)
		{
			if (this.supportsModeless)
			{
				this.uploadID = Guid.NewGuid().ToString();

				Page pg = (Page)HttpContext.Current.Handler;

				if (ButtonToUpload != null)
				{
					if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
					{
						pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", this.strModelessScript);
					}

					StringBuilder sbr = new StringBuilder ();
					sbr.Append ("if(typeof(Page_ClientValidate) == 'function' && !Page_ClientValidate())return false;" );

					sbr.Append ("VelriRaValidator=");
					sbr.Append (validateFunction);
					sbr.Append ("();");
					sbr.Append ("if(VelriRaValidator == false)return false;");

					sbr.Append ("showModelessDialog (\"");
					sbr.Append (ProgressBarUrl);
					sbr.Append ("?UploadID=");
					sbr.Append (this.uploadID);
					sbr.Append ("\", window,\"help: no; toolbar=no; status=no; status:no; dialogHeight:400px; dialogWidth:720px\");" );

					sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));

					ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
				}
			}
			else
			{
				RegisterProgressBar (ProgressBarUrl, ButtonToUpload, validateFunction);
			}
		}

		/// <summary>
		/// Register Modeless ProgressBar Method (Attaches to ImageButton.) *IE ONLY - Netscape users see RegisterProgressBar Methods*
		/// </summary>
		/// <param name="ProgressBarUrl">
		/// Register ProgressBar Method for Dynamic Files.
		///	Create a new .aspx file like UploadStatus.aspx and pass its path as ProgressBarUrl.</param>
		/// <param name="ButtonToUpload">Pass the upload file button to be clicked.</param>
		/// <param name="validateFunction">just write the function name. `required if you have client side validation fnction.`</param>
		public void RegisterModelessProgressBar (string ProgressBarUrl, System.Web.UI.WebControls.ImageButton ButtonToUpload, String validateFunction)
		{
			if (this.supportsModeless)
			{
				this.uploadID = Guid.NewGuid().ToString();

				Page pg = (Page)HttpContext.Current.Handler;

				if (ButtonToUpload != null)
				{
					if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
					{
						pg.RegisterStartupScript ("AspnetUploadV1.1.ProgressBar", this.strModelessScript);
					}

					StringBuilder sbr = new StringBuilder ();
					sbr.Append ("if(typeof(Page_ClientValidate) == 'function' && !Page_ClientValidate())return false;" );

					sbr.Append ("VelriRaValidator=");
					sbr.Append (validateFunction);
					sbr.Append ("();");
					sbr.Append ("if(VelriRaValidator == false)return false;");

					sbr.Append ("showModelessDialog (\"");
					sbr.Append (ProgressBarUrl);
					sbr.Append ("?UploadID=");
					sbr.Append (this.uploadID);
					sbr.Append ("\", window,\"help: no; toolbar=no; status=no; status:no; dialogHeight:400px; dialogWidth:720px\");" );

					sbr.Append (pg.GetPostBackEventReference (ButtonToUpload));

					ButtonToUpload.Attributes.Add ("onclick", sbr.ToString ());
				}
			}
			else
			{
				RegisterProgressBar (ProgressBarUrl, ButtonToUpload, validateFunction);
			}
		}

		#endregion

		#region Files Collection Method(s)
		public static UploadFileCollection GetUploadFiles (string Name)
		{
			UploadFileCollection ufc = new UploadFileCollection ();

			HttpRequest req = HttpContext.Current.Request;

			string key;
			if ((key = req.Form[Name]) != null && key != "")
			{
				UploadFile upl;

				if (key.IndexOf (',') > -1)
				{
					foreach (string val in key.Split (','))
					{
						if (val.Trim () != String.Empty)
						{
							upl = new UploadFile (val);
							if (upl.ContentLength > 0)
							{
								ufc.Add (upl);
							}
						}
					}
				}
				else
				{
					upl = new UploadFile (key);
					if (upl.ContentLength > 0)
					{
						ufc.Add (upl);
					}
				}
			}

			return ufc;
		}

		public static UploadFile GetUploadFile (string Name)
		{
			UploadFileCollection ufc = GetUploadFiles (Name);
			if (ufc.Count > 0)
			{
				return ufc[0];
			}

			return null;
		}
		#endregion

		#region Application Event(s)

		private void AspnetUpload_PreRender (object sender, EventArgs e)
		{
			Hashtable list = new Hashtable ();
			list.Add ("UploadID", uploadID);
			list.Add ("UploadFolder", uploadFolder);
			list.Add ("MaxRequestLength", maxRequestLength);

			using (System.IO.StringWriter writer = new System.IO.StringWriter ())
			{
				LosFormatter writeOut = new LosFormatter ();
				writeOut.Serialize (writer, list);

				((Page)sender).RegisterHiddenField ("VelriRaRequestLength", writer.ToString ());
			}
			
			IEnumerator controls = ((Page)sender).Controls.GetEnumerator ();

			while (controls.MoveNext ())
			{
				if (controls.Current is HtmlForm)
				{
					HtmlForm form = (HtmlForm)controls.Current;

					if (form.Enctype == "")
					{
						form.Enctype = "multipart/form-data";
					}
				}
			}
		}

		private void AspnetUpload_Unload (object sender, EventArgs e)
		{
			HttpContext context = HttpContext.Current;

			// the temp files that UploadModule wrote for this request
			Hashtable files;
			if ((files = (Hashtable)context.Items["ConfigInfo4AspnetUpload"]) != null)
			{
				IDictionaryEnumerator en = files.GetEnumerator ();

				while (en.MoveNext ())
				{
					string filePath = (string)en.Value;
					if (File.Exists (filePath))
					{
						File.Delete (filePath);
					}
				}
			}

			Page pg = (Page)HttpContext.Current.Handler;
			if (!pg.IsStartupScriptRegistered ("AspnetUploadV1.1.ProgressBar"))
				return;

			if (uploadID == String.Empty)
			{
				Hashtable list = (Hashtable)context.Items["ConfigInfo4AspnetUpload"];

				HttpApplicationState states = HttpContext.Current.Application;
				states.Remove ("Progress" + list["UploadID"].ToString ());
			}
		}
		#endregion
	}
}

/*
 * Runs a blocking HTTP/1.0 server that handles one connection at a time. Ini_ServerSocketOBJ
 * supplies a listening socket and a WinForms control for log text. HTTPSessionThread then accepts
 * clients in an endless loop, and ProcessRequest reads one buffer and lets Process_HTTP_Header
 * fill Request_Info. Each request goes to Send_Varjs_Page for /button.htm, to ProcessCommand when
 * a query line is present, and otherwise to sendHTMLResponse. Pages come from WWWRoot under the
 * current directory, and clientSocket and Request_Info are overwritten by every request.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace MiniWERServer
{
    class ServerSocketOBJ
    {        
        public struct  WEB_Reruest_Struct 
        {
           public string HttpMethod;
           public string URL_File;
           /// <summary>
           /// Space-separated words of the request's last line when it has no colon, such as a POST
           /// body. The array is kept between requests and only cleared element by element.
           /// </summary>
           public string [] Query_str_Array;
           public string Session_ID;
        };

        Socket serverSocket;
        Socket clientSocket;
      
        
        private string Post_Message_Str="";
        public System.Windows.Forms.Control Message_Obj;
        /// <summary>
        /// Delegate to Post_Text_Message, created in Ini_ServerSocketOBJ; Invok runs it on the
        /// control's UI thread.
        /// </summary>
        public System.Windows.Forms.MethodInvoker mi;

        public WEB_Reruest_Struct Request_Info;
        public ServerSocketOBJ()
        {
        }

        public void Ini_ServerSocketOBJ(Socket serverSocket, Control Post_Message_Obj)
        {
            this.serverSocket   = serverSocket;
            this.Message_Obj = Post_Message_Obj;
            mi = new System.Windows.Forms.MethodInvoker(this.Post_Text_Message);
        }
        //Scan Local Host IP
        public string[] Scan_Local_Host_IP()
        {
            IPAddress[] IpAddress;
            string strHostName = "";
            strHostName = System.Net.Dns.GetHostName();
            // The addresses come from a DNS lookup of the local host name, in the order DNS
            // returns them, and may mix IPv4 and IPv6.
            IPHostEntry iphostentry = System.Net.Dns.GetHostEntry(strHostName);
            IpAddress = iphostentry.AddressList;
            string[] ip_address_list_Str = new string[IpAddress.Length];
            for (int Loop_1 = 0; Loop_1 < IpAddress.Length; Loop_1++)
            {
                ip_address_list_Str[Loop_1] = IpAddress[Loop_1].ToString() ;
            }
            return ip_address_list_Str;
        }


         /// <summary>
         /// Returns the first adapter with a unicast address whose text equals Server_IP. With no
         /// match, the last adapter examined is returned rather than null, and an empty adapter
         /// list throws at the [0] read.
         /// </summary>
         public NetworkInterface Get_Adapter_Info(string Server_IP)
        {
            NetworkInterface[] Host_Adapters = NetworkInterface.GetAllNetworkInterfaces();
            NetworkInterface Host_Adapter_1 = Host_Adapters[0];
            for (int loop_1 = 0; loop_1 < Host_Adapters.Length; loop_1++)
            {
                Host_Adapter_1 = Host_Adapters[loop_1];
                IPInterfaceProperties adapterProperties =Host_Adapter_1.GetIPProperties();
                UnicastIPAddressInformationCollection uniCast = adapterProperties.UnicastAddresses;
                foreach (IPAddressInformation Net_info in uniCast)
                {
                    if (Net_info.Address.ToString().CompareTo(Server_IP) == 0)
                    {                        
                        return Host_Adapter_1;
                    }
                }
            }
            return Host_Adapter_1;
        }


    /// <summary>
    /// Never returns, so the caller needs a dedicated thread for it. Each accepted connection is
    /// handled fully before the next Accept.
    /// </summary>
    public void HTTPSessionThread()
        {
      while (true)
      {
          
        try 
        {

            clientSocket = serverSocket.Accept();

            //record connect client socket IP
            IPEndPoint clientIP = (IPEndPoint) clientSocket.RemoteEndPoint;
            IPEndPoint serverIP = (IPEndPoint)serverSocket.LocalEndPoint;

            // The pause lets more of the request arrive, since ProcessRequest sizes its buffer
            // from Available and reads only once.
            System.Threading.Thread.Sleep(500);
            ProcessRequest(); 
        }
        catch (Exception e1) 
        {
            this.Invok(e1.StackTrace.ToString());
            if (clientSocket != null)
            {
              clientSocket.Close();
            }
        }
      } //while
    }


/// <summary>
/// Runs on the UI thread. Post_Message_Str holds only the new message, so appending the control's
/// old text puts the newest line first. Once the combined text reaches 10240 characters, both are
/// emptied, including the message just added.
/// </summary>
private void Post_Text_Message()
{
           
                this.Post_Message_Str += this.Message_Obj.Text;
                this.Message_Obj.Text = Post_Message_Str;

                if (Post_Message_Str.Length >= 1024 * 10)
                {
                    this.Post_Message_Str = "";
                    this.Message_Obj.Text = "";
                }
}

/// <summary>
/// Control.Invoke blocks the server thread until the UI thread has run mi. Errors such as a
/// disposed control are swallowed here and do not reach the caller.
/// </summary>
private void Invok(string Message_Str)
    {

        try
        {
            this.Post_Message_Str = "\r\n" + Message_Str;
            this.Message_Obj.Invoke(mi);
        }
        catch (Exception)
        {
        }

    }


    private void ProcessRequest() 
  {
    // The buffer is at least 1024 bytes, and larger if more is already queued. Only what this
    // single Receive returns is parsed, decoded as ASCII.
    Byte[] bReceive = new Byte[Math.Max(1024, clientSocket.Available)];
    string sBuffer = "";
    String sHttpCommand;
    
    try
    {
      int iRecLengths = clientSocket.Receive(bReceive, 0, bReceive.Length, System.Net.Sockets.SocketFlags.None);
      sBuffer = System.Text.Encoding.ASCII.GetString(bReceive, 0, iRecLengths );
      String sDirName = System.IO.Directory.GetCurrentDirectory() + "\\WWWRoot\\";
      String sRequest = "index.html"; 

      sHttpCommand = sBuffer.Trim().ToString();
      // Splitting on CR and LF separately leaves empty entries: GET /a.htm HTTP/1.1, CRLF, Host:
      // x, CRLF CRLF, CMD=0 yields the request line, "", Host: x, three "" and CMD=0. Trim removes
      // a trailing CRLF, so a bodiless request ends on a header.
      string [] HTTP_Header_Str_Array  = sHttpCommand.Trim().Split("\r\n".ToCharArray());
    
        Process_HTTP_Header (HTTP_Header_Str_Array);
        Invok("HTTP " + Request_Info.HttpMethod + ":" + Request_Info.URL_File + "\r\n");



       // All three branches map the URL the same way: drop a leading slash, append index.html when
       // the rest is empty or ends in /, then prefix WWWRoot. For example, /docs/ becomes
       // WWWRoot\docs\index.html.
       if(Request_Info.URL_File.CompareTo("/button.htm")==0)
       {
            String  sTempRequest = Request_Info.URL_File.Trim().ToString();
            if (sTempRequest.StartsWith("/")) sTempRequest = sTempRequest.Substring(1);
            if (sTempRequest.EndsWith("/") || sTempRequest.Equals("")) sTempRequest += sRequest;
            String sPhysicalFilePath = sDirName + sTempRequest;
            Send_Varjs_Page(sPhysicalFilePath);
       }
       else if (   (Request_Info.Query_str_Array == null)
                || (Request_Info.Query_str_Array[0]==null) )
       {
            String  sTempRequest = Request_Info.URL_File.Trim().ToString();
            if (sTempRequest.StartsWith("/")) sTempRequest = sTempRequest.Substring(1);
            if (sTempRequest.EndsWith("/") || sTempRequest.Equals("")) sTempRequest += sRequest;
            String sPhysicalFilePath = sDirName + sTempRequest;
            sendHTMLResponse(sPhysicalFilePath);
       }
       else
       {
            String  sTempRequest = Request_Info.URL_File.Trim().ToString();
            if (sTempRequest.StartsWith("/")) sTempRequest = sTempRequest.Substring(1);
            if (sTempRequest.EndsWith("/") || sTempRequest.Equals("")) sTempRequest += sRequest;
            String sPhysicalFilePath = sDirName + sTempRequest;
            ProcessCommand(sPhysicalFilePath, Request_Info.Query_str_Array);
       }
    }
    catch (Exception e1)
    {
        this.Invok("Exception: " + e1.StackTrace.ToString());
        clientSocket.Close();
    }
  }


private void Process_HTTP_Header (String [] strArray)
{
    string [] Head_Cmd_Array_1=strArray[0].Trim().Split(" ".ToCharArray());
    // Array.Clear nulls each element but keeps the array. That is why ProcessRequest treats a null
    // first element the same as a missing array, meaning no query this time.
    if(Request_Info.Query_str_Array!=null)
    {
        Request_Info.HttpMethod = "";
        Array.Clear(Request_Info.Query_str_Array,0,Request_Info.Query_str_Array.Length);
        Request_Info.URL_File = "";
    }

    // A request line needs at least method, URL and version. The URL is lowercased, so later
    // suffix and path checks see lowercase names.
    if(Head_Cmd_Array_1.Length>2)
    {
        Request_Info.HttpMethod = Head_Cmd_Array_1[0].Trim().ToUpper();
        Request_Info.URL_File = Head_Cmd_Array_1[1].Trim().ToLower();
    }
   
    // The client's session from its Cookie header's SID, as HttpServer hands it out at login.
    Request_Info.Session_ID = "";
    foreach (string Header_Str in strArray)
    {
        if (Header_Str.StartsWith("Cookie:", StringComparison.OrdinalIgnoreCase))
        {
            // Substring(7) drops Cookie:. The header name matches in any case, but SID= must be
            // uppercase, and the last SID wins: Cookie: a=1; SID=abc yields abc.
            foreach (string Cookie_Str in Header_Str.Substring(7).Split(';'))
            {
                if (Cookie_Str.Trim().StartsWith("SID=")) Request_Info.Session_ID = Cookie_Str.Trim().Substring(4);
            }
        }
    }

    // A last line without a colon is taken as the query, such as the form body CMD=0&VALUE=200,
    // split on spaces into words.
    if( strArray[strArray.Length-1].IndexOf(":",0) == -1)
    {
        Request_Info.Query_str_Array = strArray[strArray.Length-1].Trim().Split(" ".ToCharArray());
    }
}

 private void Send_Varjs_Page(String httpRequest)
  {
    try
    {
        String str_file;
        HWmonitorObj HW =new HWmonitorObj(Message_Obj);
        HW.Ini_OBj(httpRequest);
        HW.Get_CPU_Port();
        HW.Set_Fre_Table();
        HW.Get_Vol_Table(System.IO.Directory.GetCurrentDirectory() + "\\EZV.dat");
        HW.Create_Hw_information();

        str_file = System.IO.File.ReadAllText(httpRequest, Encoding.Default);

        String sContent = str_file;

        Byte[] bSendData = Encoding.Default.GetBytes(sContent);

        // Content-Length is the byte count after encoding, not the character count, so it matches
        // the bytes sent.
        String sTemp =  "HTTP/1.0 200 OK\r\n"
                                      + "Server: " + "WebServer 1.0\r\n"
                                      + "Content-Length: " + bSendData.Length + "\r\n"
                                      + "Content-Type: " + this.getContentType(httpRequest) + "\r\n\r\n";

        Byte[] bSendHeader = Encoding.ASCII.GetBytes(sTemp);

        clientSocket.Send(bSendHeader, 0, bSendHeader.Length, System.Net.Sockets.SocketFlags.None);
        clientSocket.Send(bSendData, 0, bSendData.Length, System.Net.Sockets.SocketFlags.None);

        clientSocket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
        clientSocket.Close();
    }
    catch (Exception e1)
    {
        this.Invok("Exception: " + e1.StackTrace.ToString());
        clientSocket.Close();
    }
  }

  private void sendHTMLResponse(String httpRequest) 
  {
    try 
    {
      string sRootDir = System.IO.Directory.GetCurrentDirectory() + "\\WWWRoot\\";
      // A path outside WWWRoot raises FileNotFoundException. The catch below logs it and closes
      // the socket without sending a response.
      if (!Is_Under_Dir(httpRequest, sRootDir))
          throw new System.IO.FileNotFoundException("File not found", httpRequest);

      // read the HTTP file, send to the client
      System.IO.FileStream fs    = new System.IO.FileStream(httpRequest,
                                                            System.IO.FileMode.Open,
                                                            System.IO.FileAccess.Read,  
                                                            System.IO.FileShare.None);

      System.IO.BinaryReader br = new System.IO.BinaryReader(fs);
      byte[] bytes = new byte[(int)fs.Length];
      br.Read(bytes, 0, (int)fs.Length);
      br.Close();
      fs.Close();

      // build HTTP header
      String sTemp =  "HTTP/1.0 200 OK\r\n"
                      + "Server: " + "WebServer 1.0\r\n"
                      + "Content-Length: " + bytes.Length + "\r\n"
                      + "Content-Type: " + this.getContentType(httpRequest) + "\r\n\r\n";
                      
      Byte[] bSendData = Encoding.ASCII.GetBytes(sTemp);

      clientSocket.Send(bSendData, 0, bSendData.Length, System.Net.Sockets.SocketFlags.None);

      // send the file
      clientSocket.Send(bytes, 0, bytes.Length, System.Net.Sockets.SocketFlags.None);

      clientSocket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
      clientSocket.Close();
    }
    catch (Exception e1) {
        this.Invok("Exception: " + e1.StackTrace.ToString());
        clientSocket.Close();
    }
  }


  //check that a file path resolves to a location inside the given folder
  private static bool Is_Under_Dir(string sPath, string sDir)
  {
    // GetFullPath resolves .. segments first, so WWWRoot\..\secret.txt lands outside the folder
    // and fails the test.
    string sFull = System.IO.Path.GetFullPath(sPath);
    string sBase = System.IO.Path.GetFullPath(sDir);
    // The trailing separator stops a sibling such as WWWRootOld from passing the prefix test. Case
    // is ignored, as in Windows paths.
    if (!sBase.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) sBase += System.IO.Path.DirectorySeparatorChar;
    return sFull.StartsWith(sBase, StringComparison.OrdinalIgnoreCase);
  }

  //get the content type given a file name
  private string getContentType(string httpRequest) 
  {
    // Suffixes are tested without the dot, in order, and the first match wins. html precedes htm,
    // and unknown suffixes fall back to text/plain.
    if (httpRequest.EndsWith("html")) 
        return "text/html";
    if (httpRequest.EndsWith("htm"))
        return "text/html";
    if (httpRequest.EndsWith("txt"))
        return "text/plain";
    if (httpRequest.EndsWith("gif"))
        return "image/gif";
    if (httpRequest.EndsWith("jpg"))
        return "image/jpeg";
    if (httpRequest.EndsWith("jpeg"))
        return "image/jpeg";
    if (httpRequest.EndsWith("pdf"))
        return "application/pdf";
    if (httpRequest.EndsWith("pdf"))
        return "application/pdf";
    if (httpRequest.EndsWith("doc"))
        return "application/msword";
    if (httpRequest.EndsWith("xls"))
        return "application/vnd.ms-excel";
    if (httpRequest.EndsWith("ppt"))
        return "application/vnd.ms-powerpoint";
    return "text/plain";
  }

  //response for commands from client
  private void ProcessCommand(string httpRequest, string [] Cmd_Array)
  {
    string sDirName = System.IO.Directory.GetCurrentDirectory() + "\\WWWRoot\\";
    int loop_1;
    int Cmd_offset =-1;
    int Valu_offset =-1;
    int Goto_offset =-1;

    Cmd_offset = -1;
    Valu_offset = -1;
    Goto_offset = -1;



    int int_CMD =-1;
    int int_VALUE=-1;



    string Gotopage="";
    try
    {

    // Only the first word of the body is parsed, and it is uppercased so the keys match in any
    // case. cmd=0&value=200&goto=Index.htm gives CMD 0, VALUE 200 and GOTO INDEX.HTM.
    Cmd_Array[0] = Cmd_Array[0].ToUpper();
    string[] param1 = Cmd_Array[0].Trim().Split("&".ToCharArray());
    for (loop_1 = 0; loop_1 < param1.Length; loop_1++)
    {
        // Keys are found anywhere within each &-part, and later parts override earlier ones. A
        // non-numeric CMD or VALUE makes Convert.ToInt32 throw, reaching the catch that closes the
        // socket without a reply.
        Cmd_offset= param1[loop_1].IndexOf("CMD=");
        Valu_offset= param1[loop_1].IndexOf("VALUE=");
        Goto_offset= param1[loop_1].IndexOf("GOTO=");
        if (Cmd_offset != -1)
        {
            int_CMD = Convert.ToInt32(param1[loop_1].Substring(Cmd_offset + 4));
        }
        if (Valu_offset != -1)
        {
            int_VALUE = Convert.ToInt32(param1[loop_1].Substring(Valu_offset + 6));
        }
        if (Goto_offset != -1)
        {
            Gotopage = param1[loop_1].Substring(Goto_offset + 5);
        }
    }



        // CMD stays -1 when absent and falls to default, as does the CMD 7 posted by the page
        // File_Search writes.
        switch (int_CMD)
        {
            case 0:
                // Without a session ID listed in Program.Logined, Set_FSB is skipped and
                // index.html is sent instead.
                if (!Program.Logined.Contains(Request_Info.Session_ID))
                {
                    Gotopage = "index.html";
                    break;
                }
                this.Invok ("Set FSB to" + int_VALUE.ToString() + "\r\n");
                Tune Tune_Obj=new Tune();
                Tune_Obj.Set_FSB ( int_VALUE);
                break;
             default:
                this.Invok ("No Command get \r\n" );
                break;
        }


        if (Gotopage.Length == 0)
        {
            sendHTMLResponse(httpRequest); 
        }
        else
        {
            // The uppercased GOTO is lowercased and placed under WWWRoot, so INDEX.HTM serves
            // WWWRoot\index.htm. sendHTMLResponse still applies its WWWRoot check.
            Gotopage = Gotopage.ToLower();
            Gotopage = sDirName + Gotopage;
            sendHTMLResponse(Gotopage);
        }
    }
    catch (Exception e1) 
    {
        this.Invok( e1.Message );
        clientSocket.Close();
    }
  }
        
    
}
}

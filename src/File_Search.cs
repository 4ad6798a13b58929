/*
 * Writes an HTML page that lists MP3 files as a JavaScript array. Ini_Fille_Search creates or
 * truncates the output file and writes the head up to an open script block declaring Music_Array.
 * DirSearch then walks subdirectories recursively and appends one Music_Array[n] assignment per
 * MP3 found. Close_File writes the closing script and a body with a POST form and an empty
 * Play_Area div, then closes the stream. The calls must come in that order, because all three
 * write through the shared Music_File stream.
 */
using System;
using System.Text;
using System.IO;
using System.Globalization;

namespace MiniWERServer
{
    class File_Search
    {
        /// <summary>
        /// Opened by Ini_Fille_Search and closed by Close_File; DirSearch writes to it, so it must
        /// be open in between.
        /// </summary>
        public FileStream Music_File;
        public string File_Info_Str;
        public byte[] File_in_Byte;
        /// <summary>
        /// Index of the next Music_Array entry. It grows once per MP3 file, not per directory, and
        /// is never reset, so a second run on the same instance continues the numbering.
        /// </summary>
        public int Dir_Num;


        public void Ini_Fille_Search(string DefaultFile, String sDir)
        {
            int CodePage = CultureInfo.CurrentCulture.TextInfo.ANSICodePage;
            Encoding Content_Encoding = Encoding.GetEncoding(CodePage);
            Music_File = File.Open(DefaultFile, FileMode.Create);
            File_Info_Str = "<html>\r\n";
            File_Info_Str += "<head>\r\n";
            File_Info_Str += "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + Content_Encoding.BodyName + "\">";
            File_Info_Str += " <title></title>\r\n";
            File_Info_Str += " <script language=\"JavaScript\" src=\"UI.js\"></script>\r\n";
            File_Info_Str += " <script language=\"JavaScript\">\r\n";
            File_Info_Str += "var Music_Array = new Array();\r\n";

            File_in_Byte = Encoding.Default.GetBytes(File_Info_Str);
            Music_File.Write(File_in_Byte, 0, File_in_Byte.Length);
        }


        public void Close_File()
        {
            File_Info_Str = "</script>";
            File_Info_Str += "</head>\r\n";
            File_Info_Str += "<body bgcolor=\"#ffffff\" onLoad=\"Show_Music();\">\r\n";
            File_Info_Str += "<form name=\"Music\" method=\"POST\" action=\"Music.htm\">";
            File_Info_Str += "<input type=\"hidden\" name=\"CMD\" value=\"7\">";
            File_Info_Str += "<input type=\"hidden\" name=\"GOTO\" value=\"Music.htm\">";
            File_Info_Str += "<input size=\"100\" type=\"text\" name=\"Play_List\">";
            File_Info_Str += "<div id=\"Play_Area\">\r\n";

            File_Info_Str += "</div>\r\n";
            File_Info_Str += "</body>\r\n";
            File_Info_Str += "</html>\r\n";

            File_in_Byte = Encoding.Default.GetBytes(File_Info_Str);
            Music_File.Write(File_in_Byte, 0, File_in_Byte.Length);
            Music_File.Close();

        }




        /* Process all files in the directory passed in, recurse on any directories 
           that are found, and process the files they contain.*/
        public void DirSearch(string sDir)
        {
             try
             {
                 String Music_path_str;
                 String Music_File_str;
                 FileInfo fi_1;
                 // Only subdirectories of sDir are scanned for MP3 files, so files lying directly
                 // in the starting folder are not listed. Each subdirectory is then passed back in
                 // as sDir.
                 foreach (string d in Directory.GetDirectories(sDir))
                 {
                     try
                     {
                     foreach (string f in Directory.GetFiles(d, "*.MP3"))
                     {
                         fi_1 = new FileInfo(f);
                         Music_File_str = fi_1.Name.Replace("'", "\\'");
                         // Backslashes are doubled before quotes are escaped, so the backslash
                         // added before a quote is not doubled again: C:\Music\Bob's becomes
                         // C:\\Music\\Bob\'s inside the single-quoted JavaScript string.
                         Music_path_str = d.Replace("\\", "\\\\").Replace("'", "\\'");
                         File_Info_Str = "Music_Array[" + Dir_Num;
                         File_Info_Str += "] = new Ini_Music_Array('";
                         File_Info_Str += Music_path_str;
                         File_Info_Str += "','";
                         File_Info_Str += Music_File_str;
                         File_Info_Str += "');\r\n";
                         File_in_Byte = Encoding.Default.GetBytes(File_Info_Str);
                         Music_File.Write(File_in_Byte, 0, File_in_Byte.Length);
                         Dir_Num++;
                     }
                     }
                     catch (System.Exception excpt)
                     {
                         Console.WriteLine(excpt.Message);
                     }
                     // The recursion sits outside the inner try, so a folder whose files cannot be
                     // listed is still descended into. A failure listing subfolders ends only that
                     // level, through the outer catch.
                     DirSearch(d);
                 }
             }
             catch (System.Exception excpt)
             {
                 Console.WriteLine(excpt.Message);
             }
        }

    }
}

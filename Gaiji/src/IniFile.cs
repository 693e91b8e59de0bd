/*
 * Loads substitute-character mappings from an ini file in the assembly's Gaiji folder into
 * GaijiCharMap's shared table. It returns 1 after reading, and 0 when the file is absent or an
 * error occurs. Reading skips to the "[外字代用字]" header, then takes key=value lines until "[外字出力]"
 * or end of file.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;

	public class IniFile
    {
        //ini ファイル名
        private static string iniFilename = "cc_DRCS.ini";

        // iniファイルの値を取得する
        public int ReadIni()
        {
            StreamReader reader = null;
            string buf = null;
            string[] kstr = null;

            GaijiCharMap con=new GaijiCharMap();

            iniFilename = GaijiCharMap.asmPath + @"\Gaiji\" + iniFilename;

            try
            {
                if (!File.Exists(iniFilename))
                {
                    return 0;
                }

                reader = new StreamReader(
                        iniFilename,
                        System.Text.Encoding.Default);

                buf = "";
                // Skips lines up to the substitute-character section header. Without that header
                // it reads to the end, and nothing is loaded.
                do
                {
                    buf = reader.ReadLine();
                } while (buf != "[外字代用字]" && reader.Peek() != -1);
                do
                {
                    buf = reader.ReadLine();
                    if (buf == null) break;
                    kstr = buf.Split(new char[] { '=' });
                    // Only 32-character keys count as hashes; shorter lines such as the closing
                    // header are read but not added.
                    if (kstr[0].Length == 32)
                    {
                        con.Add_dicHash_Char(kstr[0], kstr[1]);
                    }
                } while (buf != "[外字出力]" && reader.Peek() != -1);

                return 1;

            } catch (Exception e) {
                // A duplicate hash thrown by Add also lands here, and any mappings added before it
                // stay in the table.
                MessageBox.Show(e.ToString(), "iniファイル読み込み中にエラーが発生しました");
                    return 0;
            } finally {
                if (reader != null) reader.Close();
            }

        }
    }

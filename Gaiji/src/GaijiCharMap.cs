/*
 * Holds process-wide lookup tables that map DRCS hash keys and character codes to substitute
 * characters, plus the running assembly's directory. Entries added through the instance method go
 * into a static dictionary, so every instance fills one shared table.
 */
using System.Collections.Generic;
using System.IO;

    // DRCS変換表ディクショナリクラス。
    public class GaijiCharMap
    {
        public static readonly Dictionary<string, string> dicHash_Char = new Dictionary<string, string>();
        public static readonly Dictionary<int, string> dicCharcode_Char = new Dictionary<int, string>();

        /// <summary>
        /// DRCS-NNのキーとゲタ文字(JIS X 0213)を設定する
        /// </summary>
        /// <param name="hash">DRCSハッシュ値</param>
        /// <param name="gaijichar">外字リストのゲタ文字</param>
        public void Add_dicHash_Char(string hash, string gaijichar)
        {
            // Dictionary.Add throws on a hash that is already present.
            dicHash_Char.Add(hash, gaijichar);
        }

        public static string asmPath = Path.GetDirectoryName( System.Reflection.Assembly.GetExecutingAssembly().Location );

    }

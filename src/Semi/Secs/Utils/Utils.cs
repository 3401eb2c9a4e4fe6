using System;
using System.IO;
using System.Linq;
using System.Text;

using System.Xml.Serialization;
using System.Reflection;

namespace Semi.Secs.Utils
{
    /// <summary>
    /// Converts byte[] to System base type as network order, and vice versa.
    /// </summary>
    public static class BigEndianConverter
    {
        /// <summary>
        /// Both map an output index to a source index. For example, on a little-endian machine with
        /// len 4, output 0 reads source 3 and output 3 reads source 0.
        /// </summary>
        private static readonly Func<int, int, int> BigEndianMachineSelector = (x, len) => x;
        private static readonly Func<int, int, int> LittleEndianMachineSelector = (x, len) => len - 1 - x;

        /// <summary>
        /// Gets the specified value's bytes which as network order.
        /// </summary>
        /// <param name="n">source value</param>
        /// <returns>value's bytes</returns>
        public static byte[] GetBytes(int n)
        {
            // BitConverter returns machine order, so reversing on little-endian hosts gives
            // network order. For example, 0x01020304 gives 01 02 03 04.
            var result = BitConverter.GetBytes(n);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(result);
            return result;
        }

        /// <summary>
        /// Gets the specified value's bytes which as network order.
        /// </summary>
        /// <param name="n">source value</param>
        /// <returns>value's bytes</returns>
        public static byte[] GetBytes(uint n)
        {
            var result = BitConverter.GetBytes(n);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(result);
            return result;
        }

        /// <summary>
        /// Gets the specified value's bytes which as network order.
        /// </summary>
        /// <param name="n">source value</param>
        /// <returns>value's bytes</returns>
        public static byte[] GetBytes(short n)
        {
            var result = BitConverter.GetBytes(n);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(result);
            return result;
        }

        /// <summary>
        /// Gets the specified value's bytes which as network order.
        /// </summary>
        /// <param name="n">source value</param>
        /// <returns>value's bytes</returns>
        public static byte[] GetBytes(ushort n)
        {
            var result = BitConverter.GetBytes(n);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(result);
            return result;
        }

        /// <summary>
        /// Gets the specified value's bytes which as network order.
        /// </summary>
        /// <param name="n">source value</param>
        /// <returns>value's bytes</returns>
        public static byte[] GetBytes(long n)
        {
            var result = BitConverter.GetBytes(n);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(result);
            return result;
        }

        /// <summary>
        /// Gets the specified value's bytes which as network order.
        /// </summary>
        /// <param name="n">source value</param>
        /// <returns>value's bytes</returns>
        public static byte[] GetBytes(ulong n)
        {
            var result = BitConverter.GetBytes(n);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(result);
            return result;
        }

        /// <summary>
        /// Gets the specified value's bytes which as network order.
        /// </summary>
        /// <param name="n">source value</param>
        /// <returns>value's bytes</returns>
        public static byte[] GetBytes(float n)
        {
            var result = BitConverter.GetBytes(n);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(result);
            return result;
        }

        /// <summary>
        /// Gets the specified value's bytes which as network order.
        /// </summary>
        /// <param name="n">source value</param>
        /// <returns>value's bytes</returns>
        public static byte[] GetBytes(double n)
        {
            var result = BitConverter.GetBytes(n);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(result);
            return result;
        }

        /// <summary>
        /// Reads bytes[start_index .. start_index+count-1]. A range past the array end throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static byte[] GetReorderedBytes(byte[] bytes, int start_index, int count)
        {
            var result = new byte[count];
            var order = BitConverter.IsLittleEndian ? LittleEndianMachineSelector : BigEndianMachineSelector;
            for (var i = 0; i < count; i++)
            {
                result[i] = bytes[start_index + order(i, count)];
            }
            return result;
        }

        /// <summary>
        /// Converts bytes to double as network order.
        /// </summary>
        /// <param name="bytes">source bytes</param>
        /// <param name="start_index">start_index</param>
        public static double ToDouble(byte[] bytes, int start_index)
        {
            var reordered = GetReorderedBytes(bytes, start_index, 8);
            return BitConverter.ToDouble(reordered, 0);
        }

        /// <summary>
        /// Converts bytes to float as network order.
        /// </summary>
        /// <param name="bytes">source bytes</param>
        /// <param name="start_index">start_index</param>
        public static float ToFloat(byte[] bytes, int start_index)
        {
            var reordered = GetReorderedBytes(bytes, start_index, 4);
            return BitConverter.ToSingle(reordered, 0);
        }

        /// <summary>
        /// Converts bytes to long as network order.
        /// </summary>
        /// <param name="bytes">source bytes</param>
        /// <param name="start_index">start_index</param>
        public static long ToInt64(byte[] bytes, int start_index)
        {
            var reordered = GetReorderedBytes(bytes, start_index, 8);
            return BitConverter.ToInt64(reordered, 0);
        }

        /// <summary>
        /// Converts bytes to ulong as network order.
        /// </summary>
        /// <param name="bytes">source bytes</param>
        /// <param name="start_index">start_index</param>
        public static ulong ToUInt64(byte[] bytes, int start_index)
        {
            var reordered = GetReorderedBytes(bytes, start_index, 8);
            return BitConverter.ToUInt64(reordered, 0);
        }

        /// <summary>
        /// Converts bytes to int as network order.
        /// </summary>
        /// <param name="bytes">source bytes</param>
        /// <param name="start_index">start_index</param>
        public static int ToInt32(byte[] bytes, int start_index)
        {
            var reordered = GetReorderedBytes(bytes, start_index, 4);
            return BitConverter.ToInt32(reordered, 0);
        }

        /// <summary>
        /// Converts bytes to uint as network order.
        /// </summary>
        /// <param name="bytes">source bytes</param>
        /// <param name="start_index">start_index</param>
        public static uint ToUInt32(byte[] bytes, int start_index)
        {
            var reordered = GetReorderedBytes(bytes, start_index, 4);
            return BitConverter.ToUInt32(reordered, 0);
        }

        /// <summary>
        /// Converts bytes to short as network order.
        /// </summary>
        /// <param name="bytes">source bytes</param>
        /// <param name="start_index">start_index</param>
        public static short ToInt16(byte[] bytes, int start_index)
        {
            var reordered = GetReorderedBytes(bytes, start_index, 2);
            return BitConverter.ToInt16(reordered, 0);
        }

        /// <summary>
        /// Converts bytes to ushort as network order.
        /// </summary>
        /// <param name="bytes">source bytes</param>
        /// <param name="start_index">start_index</param>
        public static ushort ToUInt16(byte[] bytes, int start_index)
        {
            var reordered = GetReorderedBytes(bytes, start_index, 2);
            return BitConverter.ToUInt16(reordered, 0);
        }
   }

    public static class Helper
    {
        /// <summary>
        /// Windows only. The call returns false when the process lacks the privilege to change the
        /// system time.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Kernel32.dll")]
        extern static bool SetLocalTime(ref SYSTEMTIME Time);

        /// <summary>
        /// The field order must match the eight 16-bit fields of the Win32 SYSTEMTIME, in sequence.
        /// </summary>
        struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;

            public void FromDateTime(DateTime time)
            {
                wYear = (ushort)time.Year;
                wMonth = (ushort)time.Month;
                // DayOfWeek casts with Sunday as 0. SetLocalTime ignores this field.
                wDayOfWeek = (ushort)time.DayOfWeek;
                wDay = (ushort)time.Day;
                wHour = (ushort)time.Hour;
                wMinute = (ushort)time.Minute;
                wSecond = (ushort)time.Second;
                wMilliseconds = (ushort)time.Millisecond;
            }

            public DateTime ToDateTime()
            {
                // Throws ArgumentOutOfRangeException when a field is out of range. The result has
                // DateTimeKind.Unspecified.
                return new DateTime(wYear, wMonth, wDay, wHour, wMinute, wSecond, wMilliseconds);
            }

            public static DateTime ToDateTime(SYSTEMTIME time)
            {
                return time.ToDateTime();
            }
        }

        /// <param name="bytes"></param>
        /// <param name="start_index">start byte index(default value is 0)</param>
        /// <param name="count">show byte's count(default value is All bytes)</param>
        /// <param name="cols">line break count. default value is 16</param>
        /// <param name="subcols">group byte count(default value is 4)</param>
        /// <param name="cols_delim">line break delimitor(default value is "\r\n")</param>
        /// <param name="subcols_delim">group byte delimitor(default value is "  ")</param>
        /// <param name="inter_delim">byte interval delimitor(default value is "-")</param>
        /// <param name="prefix">Formatted string prefix(default value is 4 white-space)</param>
        public static string GetFormattedHexString(
              this byte[] bytes
            , int start_index = 0
            , int count = -1                     /* all */
            , int cols = 16
            , int subcols = 4
            , string cols_delim = "\r\n"
            , string subcols_delim = "  "
            , string inter_delim = "-"
            , string prefix = "    ")
        {
            // A count of -1 means every byte from start_index to the end.
            if (count == -1)
                count = bytes.Length - start_index;

            var sb = new StringBuilder();
            sb.Append(prefix);	// line prefix

            for (var i = 0; i < count; ++i)
            {
                var index = start_index + i;
                if (i > 0)
                {
                    // The line break is checked before the group break, so at an index that is a
                    // multiple of both, only the line break is written. With the defaults, six
                    // bytes 00..05 give "    00-01-02-03  04-05".
                    if (i % cols == 0)
                    {
                        sb.Append(cols_delim);
                        sb.Append(prefix);
                    }
                    else if (i % subcols == 0)
                    {
                        sb.Append(subcols_delim);
                    }
                    else
                    {
                        sb.Append(inter_delim);
                    }
                }

                sb.Append(bytes[index].ToString("X2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Changes the system time to the specified value.
        /// </summary>
        /// <param name="datetime">DateTime</param>
        /// <returns>true if successful; otherwise false.</returns>
        public static bool SetLocalTime(DateTime datetime)
        {
            // Kind is ignored. The fields are applied as local time.
            var st = new SYSTEMTIME();
            st.FromDateTime(datetime) ;
            return SetLocalTime(ref st);
        }

        public static string AssemblyRelativeFilename(string relative_path)
        {
            if (relative_path == null)
                relative_path = "";

            // Paths starting with "/" or containing ':' are rejected with null. A null path is
            // treated as empty and yields the assembly folder.
            if (relative_path.StartsWith("/")
                || relative_path.Contains(':'))
                return null;

            var entry_assembly = Assembly.GetEntryAssembly();
            // GetEntryAssembly is null when the process was not started from a managed entry
            // point.
            if (entry_assembly == null)
                return null;

            var dir_name = Path.GetDirectoryName(entry_assembly.Location);

            return Path.GetFullPath(string.Format("{0}{1}{2}", dir_name, Path.DirectorySeparatorChar, relative_path));
        }

        public static string SpecialFolderRelativeFilename(Environment.SpecialFolder folder_type, string relative_path)
        {
            var app_data_path = Environment.GetFolderPath(folder_type);
            return Path.GetFullPath(string.Format("{0}{1}{2}", app_data_path, Path.DirectorySeparatorChar, relative_path));
        }

        /// <returns>{os_user_home_folder}/AppData/Roaming/{relative_path}</returns>
        public static string AppDataFolderRelativeFilename(string relative_path)
        {
            return SpecialFolderRelativeFilename(Environment.SpecialFolder.ApplicationData, relative_path);
        }

        /// <param name="base_path">부모 경로(마지막채 /가 없어도 자동 추가 됨)</param>
        /// <param name="child_path">디렉터리나 또는 파일</param>
        public static string GetRelativeFilePath(string base_path, string child_path)
        {
            // An empty base_path gets no separator added.
            if(base_path.Length > 0 &&
                    !(base_path.EndsWith("/") || base_path.EndsWith("\\")))
            {
                base_path += Path.DirectorySeparatorChar;
            }
            // Both paths must be absolute, or Uri throws UriFormatException. The trailing
            // separator makes MakeRelativeUri treat the base as a folder. For example, base
            // "C:\a\b" and child "C:\a\b\c.txt" give "c.txt".
            var filename = new Uri(child_path);
            var path = new Uri(base_path);
            // Unescaping turns sequences such as %20 back into the original characters.
            return Uri.UnescapeDataString(path.MakeRelativeUri(filename).ToString().Replace('/', Path.DirectorySeparatorChar));
        }

        public static T LoadObjectFromXml<T>(string filename)
            where T : class, new()
        {
            // A missing file returns null instead of throwing.
            if (File.Exists(filename) == false)
                return null;

            var serializer = new XmlSerializer(typeof(T));

            FileStream fs = null;
            try
            {
                fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                if (fs.CanRead)
                {
                    var result = serializer.Deserialize(fs);
                    if (result == null)
                        throw new NullReferenceException("Deserialize object is null");
                    var obj = result as T;
                    if (obj == null)
                        throw new InvalidCastException( string.Format( "Deserialize object is not {0} type.", typeof( T ).Name));

                    return obj;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
                fs = null;
            }
            // Reached only when the stream cannot be read.
            return null;
        }

        public static bool LoadObjectFromXml<T>(T obj, string filepath)
            where T : class, new()
        {
            var load_data = LoadObjectFromXml<T>(filepath);
            if (load_data != null)
            {
                var obj_type = obj.GetType();
                var props = obj_type.GetProperties();
                foreach (var prop in props)
                {
                    // Only public, writable, non-indexed properties without XmlIgnore are copied.
                    // obj should be exactly of type T, since values are read from an object of
                    // type T.
                    var using_attribs = prop.GetCustomAttributes(typeof(XmlIgnoreAttribute), true);
                    if (using_attribs.Length > 0 || !prop.CanWrite || prop.GetIndexParameters().Length > 0)
                        continue;

                    var value = prop.GetValue(load_data, null);
                    // The copy is shallow, so reference values are shared with the loaded object.
                    prop.SetValue(obj, value, null);
                }
                return true;
            }
            else
                return false;
        }

        public static bool SaveObjectToXml(object obj, string filepath)
        {
            // validate source parameters
            if (filepath == null || filepath.Length == 0)
                return false;

            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                // The result is not checked. A missing folder surfaces as an exception when the
                // FileStream is opened.
                CreateParentFolderIfNotExist(filepath);

                // A null obj throws here.
                var serializer = new XmlSerializer(obj.GetType());
                // FileMode.Create truncates any existing file. FileShare.None blocks other readers
                // until the file is closed.
                fs = new FileStream(filepath, FileMode.Create, FileAccess.Write, FileShare.None);

                if (fs.CanWrite)
                {
                    sw = new StreamWriter(fs, Encoding.UTF8);
                    serializer.Serialize(sw, obj);
                    sw.WriteLine();
                    sw.Flush();
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (sw != null)
                    sw.Close();
                if (fs != null)
                    fs.Close();

                sw = null;
                fs = null;
            }

            return false;
        }

        public static bool CreateParentFolderIfNotExist(string file_path)
        {
            // A relative path resolves against the current directory. The parent is null for a
            // root path.
            var parent = Directory.GetParent(Path.GetFullPath(file_path));
            if (parent == null)
                return false;

            try
            {
                if (!parent.Exists)
                {
                    parent.Create();
                }
                return Directory.Exists(parent.FullName);
            }
            catch (IOException)
            { }
            return false;
        }

        public static bool CreateFolderIfNotExist(string folder_path)
        {
            if (folder_path == null || folder_path.Length == 0)
                return false;

            try
            {
                if (!Directory.Exists(folder_path))
                {
                    Directory.CreateDirectory(folder_path);
                }

                return Directory.Exists(folder_path);
            }
            catch (IOException)
            { }
            return false;
        }

        public static T EnumParse<T>(string val)
        {
            // Matching is case-sensitive and throws ArgumentException for unknown names. Numeric
            // strings and comma-separated names are also accepted.
            return (T)Enum.Parse(typeof(T), val);
        }
    }
}

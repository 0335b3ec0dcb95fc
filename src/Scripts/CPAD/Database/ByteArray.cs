/*
 * Serialises table data into a fixed-size byte buffer and reads it back through one shared cursor,
 * position. Every number goes through a sign-magnitude varint of 1 to 4 bytes: floats are stored
 * as int thousandths, longs as two varints, and strings and arrays as a varint length followed by
 * their items. The WriteAs* methods parse text cells into these forms. Each Read_* method must be
 * called in the same order as its matching writer, since nothing in the stream marks types.
 */
using System.Text;
using System;
using System.IO;
using System.Globalization;


namespace Database
{
    public class ByteArray
    {
        /// <summary>
        /// Capacity is fixed at construction and writes never grow it, so a write past its end
        /// throws.
        /// </summary>
        private byte[] _bt;
        
        private static System.Text.UTF8Encoding coding = new System.Text.UTF8Encoding(false);

        /// <summary>
        /// 当前读取的位置
        /// </summary>
        public int position;

        /// <summary>
        /// High-water mark of written bytes: moving position back and rewriting does not shrink it.
        /// </summary>
        private int _length;

        public ByteArray(int len)
        {
            _bt = new byte[len];
            position = 0;
            _length = 0;
        }

        /// <summary>
        /// Loads the whole file for reading, so length equals the file size and position starts at
        /// 0.
        /// </summary>
        public ByteArray(string filePath)
        {
        	_bt = File.ReadAllBytes(filePath);
        	position = 0;
        	_length = _bt.Length;
        }

        /// <summary>
        /// Rewinds for rewriting without clearing the old bytes.
        /// </summary>
        public void Reset()
        {
            position = 0;
            _length = 0;
        }

        public byte[] bt
        {
            get { return _bt; }
        }

        public int length
        {
            get { return _length; }
        }

        /// <summary>
        /// The first byte holds the low 6 magnitude bits, bit 6 the sign and bit 7 a continuation
        /// flag; up to three more bytes carry 7 bits each, so magnitudes up to 2^27-1
        /// (MAX_EXCEL_INT) fit. Example: for -200 the magnitude is 200; its low bits 8 plus the
        /// sign give 0x48, which becomes 0xC8 with the continuation flag, and the remaining 3 gives
        /// 0x03.
        /// </summary>
        public void Write(int v)
        {
            //只能表示-2^27到2^27的范围内的值
            bool isNegative = v < 0;
            if (isNegative)
                v = -v;

            int count = 1;
            int nt = v & 0x3F;
            if (isNegative)
                nt |= 0x40;
            v >>= 6;
            _bt[position] = (byte)(v > 0 ? (nt | 0x80) : nt);
            position++;
            if (position > _length)
                _length = position;
            while (v > 0)
            {
                nt = v & 0x7F;
                v >>= 7;
                _bt[position] = (byte)(v > 0 ? (nt | 0x80) : nt);
                position++;
                if (position > _length)
                    _length = position;
                count++;
                // Caps the encoding at four bytes in total.
                if (count >= 4)
                    break;
            }
        }

        /// <summary>
        /// 2^27-1, the largest magnitude Write(int) can encode; it is also the base that splits
        /// longs.
        /// </summary>
        const int MAX_EXCEL_INT = 134217727;

        public void Write(byte v)
        {
            _bt[position] = v;
            position++;
            if (position > _length)
                _length = position;
        }

        /// <summary>
        /// Keeps three decimals by truncating v*1000: 1.2345 becomes 1234 and reads back as 1.234.
        /// The int range limits values to about ±134217.727.
        /// </summary>
        public void Write(float v)
        {
            v *= 1000f;
            Write((int)(v));
        }

        /// <summary>
        /// Stores the quotient and remainder by MAX_EXCEL_INT. Example: 300000000 becomes 2 and
        /// 31564546, and Read_long recombines them as 2*134217727+31564546.
        /// </summary>
        public void Write(long v)
        {
            int v1 = (int)(v / MAX_EXCEL_INT);
            int v2 = (int)(v % MAX_EXCEL_INT);
            Write(v1);
            Write(v2);
        }

        /// <summary>
        /// Writes the varint byte count, then the UTF-8 bytes; an empty string writes only a 0
        /// length.
        /// </summary>
        public void Write(string v)
        {
            byte[] arr = coding.GetBytes(v);
            Write(arr.Length);
            System.Array.Copy(arr, 0, _bt, position, arr.Length);
            position += arr.Length;
            if (position > _length)
                _length = position;
        }

        public void Write(byte[] sourceData, int sourceIndex, int length)
        {
            System.Array.Copy(sourceData, sourceIndex, _bt, position, length);
            position += length;
            if (position > _length)
                _length = position;
        }

        //写入整数
        public void WriteAsInt(string v)
        {
            // An unparsable cell writes 0, since TryParse sets the out value to 0 on failure. This
            // parse uses the current culture, unlike the float parses.
            int intv = 0;
            int.TryParse(v,out intv);
            Write(intv);
        }

        //写入浮点数，转为整数，之前先*1000,保留3位小数
        public void WriteAsFloat(string v)
        {
            float floatv = 0;
            float.TryParse(v, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out floatv);
            Write(floatv);
        }

        public void WriteAsLong(string v)
        {
            long lv = 0;
            long.TryParse(v, out lv);
            Write(lv);
        }

        /// <summary>
        /// Accepts text such as "[1.5,2,3]", stored as 1500, 2000, 3000. Empty text or fewer than
        /// three parts writes three zeros, and parts after the third are ignored, so Read_vector3
        /// always finds three values.
        /// </summary>
        public void WriteAsVector3(string v)
        {
            v = v.Replace("[", string.Empty);
            v = v.Replace("]", string.Empty);
            if (string.IsNullOrEmpty(v))
            {
                Write(0);
                Write(0);
                Write(0);
                return;
            }
            string[] arr = v.Split(',');
            if (arr.Length < 3)
            {
                Write(0);
                Write(0);
                Write(0);
                return;
            }
            float v0;
            float.TryParse(arr[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out v0);
            float v1;
            float.TryParse(arr[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out v1);
            float v2;
            float.TryParse(arr[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out v2);
            Write(v0);
            Write(v1);
            Write(v2);
        }

        /// <summary>
        /// Strips brackets and braces, then writes a count and each value. "{1, 2,3}" gives
        /// 3,1,2,3, empty text gives just 0, and a trailing comma adds an entry of 0.
        /// </summary>
        public void WriteAsIntArray(string v)
        {
            v = v.Replace("[", string.Empty);
            v = v.Replace("]", string.Empty);
            v = v.Replace("}", string.Empty);
            v = v.Replace("{", string.Empty);
            v = v.Trim(' ');
            if (string.IsNullOrEmpty(v))
            {
                Write(0);
                return;
            }
            string[] arr = v.Split(',');
            int count = arr.Length;
            Write(count);
            int t;
            for (int i = 0; i < count; i++)
            {
                int.TryParse(arr[i], out t);
                Write(t);
            }
        }

        public void WriteAsFloatArray(string v)
        {
            v = v.Replace("[", string.Empty);
            v = v.Replace("]", string.Empty);
            v = v.Replace("}", string.Empty);
            v = v.Replace("{", string.Empty);
            v = v.Trim(' ');
            if (string.IsNullOrEmpty(v))
            {
                Write(0);
                return;
            }
            string[] arr = v.Split(',');
            int count = arr.Length;
            Write(count);
            float t;
            for (int i = 0; i < count; i++)
            {
                float.TryParse(arr[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out t);
                Write(t);
            }
        }


        /// <summary>
        /// Items keep the spaces around commas, so "a, b" stores "a" and " b".
        /// </summary>
        public void WriteAsStringArray(string v)
        {
            v = v.Replace("[", string.Empty);
            v = v.Replace("]", string.Empty);
            v = v.Replace("}", string.Empty);
            v = v.Replace("{", string.Empty);
            v = v.Trim(' ');
            if (string.IsNullOrEmpty(v))
            {
                Write(0);
                return;
            }
            string[] arr = v.Split(',');
            int count = arr.Length;
            Write(count);
            for (int i = 0; i < count; i++)
            {
                Write(arr[i]);
            }
        }

        /// <summary>
        /// These tokens split the inner rows. Example: "[[1,2],[3]]" splits into "[[1,2" and "3]]";
        /// the 1-D writers strip the leftover brackets, giving count 2, then rows 1,2 and 3.
        /// </summary>
        static string[] arr2DArraySplit = new string[] { "],[", "},{" };
        public void WriteAsFloatArray2d(string v)
        {
            if (string.IsNullOrEmpty(v))
            {
                Write(0);
                return;
            }
            string[] arr = v.Split(arr2DArraySplit, System.StringSplitOptions.RemoveEmptyEntries);
            int count = arr.Length;
            Write(count);
            for (int i = 0; i < count; i++)
            {
                WriteAsFloatArray(arr[i]);
            }
        }

        public void WriteAsIntArray2d(string v)
        {
            if (string.IsNullOrEmpty(v))
            {
                Write(0);
                return;
            }
            string[] arr = v.Split(arr2DArraySplit, System.StringSplitOptions.RemoveEmptyEntries);
            int count = arr.Length;
            Write(count);
            for (int i = 0; i < count; i++)
            {
                WriteAsIntArray(arr[i]);
            }
        }


        /// <summary>
        /// 写入参数ByteArray
        /// </summary>
        public void Write(ByteArray v)
        {
            // Writes only the first length bytes of v, prefixed by that count, which matches
            // ReadByteArray.
            Write(v.length);
            Write(v.bt, 0, v.length);
        }

        /// <summary>
        /// Clearing bit 6 leaves tt equal to nt only when the continuation bit is clear, so the
        /// loop runs while bytes continue; later bytes shift by 6, 13, then 20 bits. Decoding 0xC8
        /// 0x03: 8 with the sign set, then 3&lt;&lt;6 = 192 is added, giving -200.
        /// </summary>
        public int Read_int()
        {
            int count = 1;
            int tt = _bt[position];
            position++;
            int nt = tt & 0x3F;
            bool isNegative = (tt & 0x40) > 0;
            tt = tt & 0xBF;
            int v = nt;
            while (tt != nt)
            {
                tt = _bt[position];
                position++;
                nt = tt & 0x7F;
                v |= nt << ((count - 1) * 7 + 6);
                count++;
                if (count >= 4)
                    break;
            }
            if (isNegative)
                v = -v;
            return v;
        }

        public float Read_float()
        {
            return Read_int() * 0.001f;
        }

        public long Read_long()
        {
            long v1 = Read_int();
            long v2 = Read_int();
            return v1 * MAX_EXCEL_INT + v2;
        }

        /// <summary>
        /// A length of 0 or less returns an empty string without moving past any bytes.
        /// </summary>
        public string Read_string()
        {
            int len = Read_int();
            if (len <= 0)
                return string.Empty;
            string s = coding.GetString(_bt, position, len);
            position += len;
            return s;
        }

        /// <summary>
        /// Consumes one int so that later reads stay aligned, and returns an empty string.
        /// </summary>
        public string Read_localize()
        {
            int id = Read_int();
            if (id < 0)
                return string.Empty;
            return string.Empty;
        }

        public UnityEngine.Vector3 Read_vector3()
        {
            return new UnityEngine.Vector3(Read_float(), Read_float(), Read_float());
        }

        /// <summary>
        /// Reads are not bounds-checked against length; a count of 0 yields an empty array.
        /// </summary>
        public int[] Read_int_array()
        {
            int count = Read_int();
            int[] arr = new int[count];
            for (int i = 0; i < count; i++)
            {
                arr[i] = Read_int();
            }
            return arr;
        }

        public float[] Read_float_array()
        {
            int count = Read_int();
            float[] arr = new float[count];
            for (int i = 0; i < count; i++)
            {
                arr[i] = Read_float();
            }
            return arr;
        }

        public string[] Read_string_array()
        {
            int count = Read_int();
            string[] arr = new string[count];
            for (int i = 0; i < count; i++)
            {
                arr[i] = Read_string();
            }
            return arr;
        }

        public float[][] Read_float_array_2d()
        {
            int count = Read_int();
            float[][] arr = new float[count][];
            for (int i = 0; i < count; i++)
            {
                int _count = Read_int();
                arr[i] = new float[_count];
                for (int j = 0; j < _count; j++)
                {
                    arr[i][j] = Read_float();
                }
            }
            return arr;
        }

        public int[][] Read_int_array_2d()
        {
            int count = Read_int();
            int[][] arr = new int[count][];
            for (int i = 0; i < count; i++)
            {
                int _count = Read_int();
                arr[i] = new int[_count];
                for (int j = 0; j < _count; j++)
                {
                    arr[i][j] = Read_int();
                }
            }
            return arr;
        }

        /// <summary>
        /// 读出ByteArray并返回
        /// </summary>
        public ByteArray ReadByteArray()
        {
            // just return a copy of the requested length
            int count = Read_int();
            // On a bad count it logs and returns null, leaving position just after the count.
            if (count<0 || position+count>length)
            {
            	UnityEngine.Debug.LogError("ReadByteArray数据异常：count="+count+",pos="+position+",len="+length);
            	return null;
            }

            // The copy owns its own buffer, sized exactly to count, so later changes to either
            // buffer do not affect the other.
            ByteArray copy = new ByteArray(count);
            System.Array.Copy(_bt, position, copy._bt, 0, count);

            position += count;

            copy._length = count;
            return copy;
        }
    }
}

/*
 * Keeps numbers in memory only in scrambled form, so their plain bits never stay in a field. Each
 * holder class draws a random key when it is built and stores its value XORed with that key. Every
 * getter or setter decodes into a local union, reads or patches the view it needs, then encodes
 * again. The explicit-layout structs let one set of bytes be read as int, uint, float, long,
 * ulong, double, two 32-bit halves or single bytes. The ParamS_ subclasses each expose one typed
 * Value, and a separate extension shuffles arrays in place.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System;

internal static class RandomExtensions
{
    /// <summary>
    /// Fisher–Yates shuffle in place: n walks down from the end, and each position swaps with a
    /// random index at or below it. Arrays of length 0 or 1 are left unchanged, and a null array
    /// throws on array.Length.
    /// </summary>
    public static void Shuffle<T>(this System.Random rng, T[] array)
    {
        int n = array.Length;
        while(n > 1)
        {
            // Next gets the old n as its exclusive bound, then n drops by one to name the slot
            // being filled. For length 3, k is 0..2 and array[2] swaps with array[k]; then k is
            // 0..1 and array[1] swaps with array[k].
            int k = rng.Next(n--);
            T temp = array[n];
            array[n] = array[k];
            array[k] = temp;
        }
    }
}



//--------------------------------------------------------
// 数値のメモリをシャッフルするプログラム
// 	数値データのメモリ類を読み書きして改ざんしにくくします。
//--------------------------------------------------------

public class MemShuffle {
    /// <summary>
    /// Overlays one uint with its four bytes at offsets 0 to 3. byte0_val is the lowest-addressed
    /// byte, which is the least significant one on little-endian hardware.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    struct UnionValueByte32 {
        [FieldOffset(0)] public uint uint_val;
        [FieldOffset(0)] public byte byte0_val;
        [FieldOffset(1)] public byte byte1_val;
        [FieldOffset(2)] public byte byte2_val;
        [FieldOffset(3)] public byte byte3_val;

        /// <summary>
        /// Indices 0 to 3 map to the byte fields. Any other index reads as 0, and a write to it is
        /// ignored rather than throwing.
        /// </summary>
        public byte this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return byte0_val;
                    case 1:
                        return byte1_val;
                    case 2:
                        return byte2_val;
                    case 3:
                        return byte3_val;
                    default:
                        return 0;
                }

            }
            set
            {
                switch (index)
                {
                    case 0:
                        byte0_val = value;
                        break;
                    case 1:
                        byte1_val = value;
                        break;
                    case 2:
                        byte2_val = value;
                        break;
                    case 3:
                        byte3_val = value;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Eight-byte version of the same overlay over a ulong; out-of-range indices again read 0 and
    /// drop writes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    struct UnionValueByte64 {
        [FieldOffset(0)] public ulong ulong_val;
        [FieldOffset(0)] public byte byte0_val;
        [FieldOffset(1)] public byte byte1_val;
        [FieldOffset(2)] public byte byte2_val;
        [FieldOffset(3)] public byte byte3_val;
        [FieldOffset(4)] public byte byte4_val;
        [FieldOffset(5)] public byte byte5_val;
        [FieldOffset(6)] public byte byte6_val;
        [FieldOffset(7)] public byte byte7_val;

        public byte this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return byte0_val;
                    case 1:
                        return byte1_val;
                    case 2:
                        return byte2_val;
                    case 3:
                        return byte3_val;
                    case 4:
                        return byte4_val;
                    case 5:
                        return byte5_val;
                    case 6:
                        return byte6_val;
                    case 7:
                        return byte7_val;
                    default:
                        return 0;
                }

            }
            set
            {
                switch (index)
                {
                    case 0:
                        byte0_val = value;
                        break;
                    case 1:
                        byte1_val = value;
                        break;
                    case 2:
                        byte2_val = value;
                        break;
                    case 3:
                        byte3_val = value;
                        break;
                    case 4:
                        byte4_val = value;
                        break;
                    case 5:
                        byte5_val = value;
                        break;
                    case 6:
                        byte6_val = value;
                        break;
                    case 7:
                        byte7_val = value;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Splits a ulong into two uint halves: index 0 covers bytes 0 to 3 and index 1 covers bytes 4
    /// to 7. On little-endian hardware index 0 is the low word, and other indices read 0 and ignore
    /// writes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    struct UnionValueUint64 {
        [FieldOffset(0)] public ulong ulong_val;
        [FieldOffset(0)] public uint uint0_val;
        [FieldOffset(4)] public uint uint1_val;

        public uint this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return uint0_val;
                    case 1:
                        return uint1_val;
                    default:
                        return 0;
                }

            }
            set
            {
                switch (index)
                {
                    case 0:
                        uint0_val = value;
                        break;
                    case 1:
                        uint1_val = value;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Same split with signed halves, so a stored word of 0xFFFFFFFF reads back as -1.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    struct UnionValueInt64 {
        [FieldOffset(0)] public ulong ulong_val;
        [FieldOffset(0)] public int int0_val;
        [FieldOffset(4)] public int int1_val;

        public int this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return int0_val;
                    case 1:
                        return int1_val;
                    default:
                        return 0;
                }

            }
            set
            {
                switch (index)
                {
                    case 0:
                        int0_val = value;
                        break;
                    case 1:
                        int1_val = value;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// All members share the same four bytes, so writing float_val and reading uint_val gives the
    /// raw IEEE 754 bits; for example, 1.0f reads as 0x3F800000. This lets floats and ints pass
    /// through the uint-only XOR routines.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    struct UnionValue32
    {
        [FieldOffset(0)] public int int_val;
        [FieldOffset(0)] public uint uint_val;
        [FieldOffset(0)] public float float_val;
        [FieldOffset(0)] public UnionValueByte32 byte_array;
    }

    /// <summary>
    /// The long, ulong, double, byte, uint-pair and int-pair views all alias the same eight bytes.
    /// Encoding the two uint halves therefore scrambles whichever view was written.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    struct UnionValue64
    {
        [FieldOffset(0)] public long long_val;
        [FieldOffset(0)] public ulong ulong_val;
        [FieldOffset(0)] public double double_val;
        [FieldOffset(0)] public UnionValueByte64 byte_array;
        [FieldOffset(0)] public UnionValueUint64 uint_array;
        [FieldOffset(0)] public UnionValueInt64 int_array;
    }

    /// <summary>
    /// One generator, seeded from the tick count, supplies the keys of every holder instance.
    /// </summary>
    static System.Random random_obj = new System.Random(System.Environment.TickCount);

    static private uint _en_value_uint(uint a, uint b)
    {
        return a;
    }
    static private uint _de_value_uint(uint a, uint b)
    {
        return a;
    }

    /// <summary>
    /// XOR with the key, so applying it twice with the same b restores the value. For example, 0x12
    /// ^ 0xFF = 0xED, and 0xED ^ 0xFF = 0x12. en_value_uint and de_value_uint are identical, which
    /// is what makes them a matching pair.
    /// </summary>
    static private uint en_value_uint(uint a, uint b)
    {
        return a ^ b;
    }
    static private uint de_value_uint(uint a, uint b)
    {
        return a ^ b;
    }


    /// <summary>
    /// Holds one 32-bit value: val_a keeps the encoded bits and val_b the key. The plain value
    /// exists only in locals during a call.
    /// </summary>
    public class Param32S_value
    {
        UnionValue32 val_a;
        uint val_b;

        /// <summary>
        /// Each key byte comes from Next(1, 255), that is 1 to 254. No key byte is zero, so every
        /// stored byte differs from the plain byte it encodes.
        /// </summary>
        public Param32S_value()
        {
            val_b = 0;
            val_b |= (uint)(random_obj.Next(1, 255));
            val_b |= (uint)(random_obj.Next(1, 255) << 8);
            // 254 << 24 overflows int into a negative number. The unchecked cast to uint keeps the
            // same bit pattern, 0xFE000000.
            val_b |= (uint)(random_obj.Next(1, 255) << 16);
            val_b |= (uint)(random_obj.Next(1, 255) << 24);
        }

        public int ValueInt
        {
            get
            {
                // C# tracks definite assignment per field and ignores the overlap, so int_val is
                // zeroed only to make it readable. It then returns the decoded uint written next.
                UnionValue32 a;
                a.uint_val = 0;
                a.int_val = 0;
                a.uint_val = de_value_uint(val_a.uint_val, val_b);
                return a.int_val;
            }
            set
            {
                val_a.int_val = value;
                // Writes the raw bits through the int view first, then XORs them in place through
                // the uint view.
                val_a.uint_val = en_value_uint(val_a.uint_val, val_b);
            }
        }
        public uint ValueUint
        {
            get
            {
                UnionValue32 a;
                a.uint_val = 0;
                a.uint_val = de_value_uint(val_a.uint_val, val_b);
                return a.uint_val;
            }
            set
            {
                val_a.uint_val = value;
                val_a.uint_val = en_value_uint(val_a.uint_val, val_b);
            }
        }

        public float ValueFloat
        {
            get
            {
                UnionValue32 a;
                a.float_val = 0;
                a.uint_val = de_value_uint(val_a.uint_val, val_b);
                return a.float_val;
            }
            set
            {
                val_a.float_val = value;
                val_a.uint_val = en_value_uint(val_a.uint_val, val_b);
            }
        }

        public byte getValueByteArray(int index)
        {
            byte ret = 0;
            UnionValue32 a;
            a.uint_val = 0;
            // This new() makes byte_array usable for the indexer call, but it zeroes all four
            // bytes, so it must come before the decode or it would wipe the decoded value.
            a.byte_array = new UnionValueByte32();

            a.uint_val = de_value_uint(val_a.uint_val, val_b);
            ret = a.byte_array[index];

            return ret;
        }

        /// <summary>
        /// Read-modify-write: decode, patch one byte, then re-encode with the same key. On
        /// little-endian hardware, value 0x11223344 with index 0 set to 0xAA becomes 0x112233AA. An
        /// index outside 0 to 3 leaves the value unchanged.
        /// </summary>
        public void setValueByteArray(int index, byte val)
        {
            UnionValue32 a;
            a.uint_val = 0;
            a.byte_array = new UnionValueByte32();

            a.uint_val = de_value_uint(val_a.uint_val, val_b);

            a.byte_array[index] = val;

            val_a.uint_val = en_value_uint(a.uint_val, val_b);
        }
    }

    /// <summary>
    /// 64-bit holder that encodes each uint half against its own 32-bit slice of val_b. Decoding
    /// uses the same slices, so each half round-trips independently.
    /// </summary>
    public class Param64S_value
    {
        UnionValue64 val_a;
        ulong val_b;

        public Param64S_value()
        {
            val_b = 0;
            val_b |= (ulong)(random_obj.Next(1, 255));
            val_b |= (ulong)(random_obj.Next(1, 255) << 8);
            val_b |= (ulong)(random_obj.Next(1, 255) << 16);
            val_b |= (ulong)(random_obj.Next(1, 255) << 24);
            val_b |= (ulong)(random_obj.Next(1, 255));
            val_b |= (ulong)(random_obj.Next(1, 255) << 8);
            val_b |= (ulong)(random_obj.Next(1, 255) << 16);
            val_b |= (ulong)(random_obj.Next(1, 255) << 24);
        }

        public long ValueLong
        {
            get
            {
                UnionValue64 a;
                a.long_val = 0;
                a.ulong_val = 0;
                // uint_array is assigned so its indexer may be called. Both halves are then
                // written, so every byte of the union holds decoded data before long_val is read.
                a.uint_array = new UnionValueUint64();

                a.uint_array[0] = de_value_uint(val_a.uint_array[0], (uint)(val_b & 0xFFFFFFF));
                a.uint_array[1] = de_value_uint(val_a.uint_array[1], (uint)((val_b >> 32) & 0xFFFFFFF));
                return a.long_val;
            }
            set
            {
                // Stores the raw value first, then replaces each half with its encoded form in
                // place.
                val_a.long_val = value;
                val_a.uint_array[0] = en_value_uint(val_a.uint_array[0], (uint)(val_b & 0xFFFFFFF));
                val_a.uint_array[1] = en_value_uint(val_a.uint_array[1], (uint)((val_b >> 32) & 0xFFFFFFF));

            }
        }
        public ulong ValueUlong
        {
            get
            {
                UnionValue64 a;
                a.ulong_val = 0;
                a.uint_array = new UnionValueUint64();
                a.uint_array[0] = de_value_uint(val_a.uint_array[0], (uint)(val_b & 0xFFFFFFF));
                a.uint_array[1] = de_value_uint(val_a.uint_array[1], (uint)((val_b >> 32) & 0xFFFFFFF));
                return a.ulong_val;
            }
            set
            {
                val_a.ulong_val = value;
                val_a.uint_array[0] = en_value_uint(val_a.uint_array[0], (uint)(val_b & 0xFFFFFFF));
                val_a.uint_array[1] = en_value_uint(val_a.uint_array[1], (uint)((val_b >> 32) & 0xFFFFFFF));
            }
        }

        public double ValueDouble
        {
            get
            {
                UnionValue64 a;
                a.double_val = 0;
                a.ulong_val = 0;
                a.uint_array = new UnionValueUint64();

                a.uint_array[0] = de_value_uint(val_a.uint_array[0], (uint)(val_b & 0xFFFFFFF));
                a.uint_array[1] = de_value_uint(val_a.uint_array[1], (uint)((val_b >> 32) & 0xFFFFFFF));
                // Reads the eight decoded bytes back as an IEEE 754 double.
                return a.double_val;
            }
            set
            {
                val_a.double_val = value;
                val_a.uint_array[0] = en_value_uint(val_a.uint_array[0], (uint)(val_b & 0xFFFFFFF));
                val_a.uint_array[1] = en_value_uint(val_a.uint_array[1], (uint)((val_b >> 32) & 0xFFFFFFF));
            }
        }
        public byte getValueByteArray(int index)
        {
            byte ret = 0;
            UnionValue64 a;
            a.ulong_val = 0;
            a.uint_array = new UnionValueUint64();
            // Both new() assignments satisfy definite assignment for the two indexer views and
            // zero the union, so they must precede the decode.
            a.byte_array = new UnionValueByte64();

            a.uint_array[0] = de_value_uint(val_a.uint_array[0], (uint)(val_b & 0xFFFFFFF));
            a.uint_array[1] = de_value_uint(val_a.uint_array[1], (uint)((val_b >> 32) & 0xFFFFFFF));
            ret = a.byte_array[index];

            return ret;
        }

        /// <summary>
        /// Re-encodes both halves even when only one byte changed. Indices outside 0 to 7 leave the
        /// value unchanged.
        /// </summary>
        public void setValueByteArray(int index, byte val)
        {
            UnionValue64 a;
            a.uint_array = new UnionValueUint64();
            a.byte_array = new UnionValueByte64();

            a.uint_array[0] = de_value_uint(val_a.uint_array[0], (uint)(val_b & 0xFFFFFFF));
            a.uint_array[1] = de_value_uint(val_a.uint_array[1], (uint)((val_b >> 32) & 0xFFFFFFF));

            a.byte_array[index] = val;

            val_a.uint_array[0] = en_value_uint(a.uint_array[0], (uint)(val_b & 0xFFFFFFF));
            val_a.uint_array[1] = en_value_uint(a.uint_array[1], (uint)((val_b >> 32) & 0xFFFFFFF));
        }

        /// <summary>
        /// Returns one decoded half: index 0 covers bytes 0 to 3, index 1 covers bytes 4 to 7, and
        /// any other index gives 0.
        /// </summary>
        public uint getValueUintArray(int index)
        {
            uint ret = 0;
            UnionValue64 a;
            a.ulong_val = 0;
            a.uint_array = new UnionValueUint64();

            a.uint_array[0] = de_value_uint(val_a.uint_array[0], (uint)(val_b & 0xFFFFFFF));
            a.uint_array[1] = de_value_uint(val_a.uint_array[1], (uint)((val_b >> 32) & 0xFFFFFFF));
            ret = a.uint_array[index];

            return ret;
        }

        /// <summary>
        /// On little-endian hardware, with ValueUlong at 0x0000000500000007, setValueUintArray(1,
        /// 9) makes it 0x0000000900000007.
        /// </summary>
        public void setValueUintArray(int index, uint val)
        {
            UnionValue64 a;
            a.uint_array = new UnionValueUint64();

            a.uint_array[0] = de_value_uint(val_a.uint_array[0], (uint)(val_b & 0xFFFFFFF));
            a.uint_array[1] = de_value_uint(val_a.uint_array[1], (uint)((val_b >> 32) & 0xFFFFFFF));

            a.uint_array[index] = val;

            val_a.uint_array[0] = en_value_uint(a.uint_array[0], (uint)(val_b & 0xFFFFFFF));
            val_a.uint_array[1] = en_value_uint(a.uint_array[1], (uint)((val_b >> 32) & 0xFFFFFFF));
        }

        public int getValueIntArray(int index)
        {
            int ret = 0;
            UnionValue64 a;
            a.ulong_val = 0;
            a.int_array = new UnionValueInt64();
            a.uint_array = new UnionValueUint64();

            a.uint_array[0] = de_value_uint(val_a.uint_array[0], (uint)(val_b & 0xFFFFFFF));
            a.uint_array[1] = de_value_uint(val_a.uint_array[1], (uint)((val_b >> 32) & 0xFFFFFFF));
            ret = a.int_array[index];

            return ret;
        }

        /// <summary>
        /// Decodes through the uint view and overwrites one half through the int view, which
        /// aliases the same bytes. It then re-encodes through the uint view.
        /// </summary>
        public void setValueIntArray(int index, int val)
        {
            UnionValue64 a;
            a.int_array = new UnionValueInt64();
            a.uint_array = new UnionValueUint64();

            a.uint_array[0] = de_value_uint(val_a.uint_array[0], (uint)(val_b & 0xFFFFFFF));
            a.uint_array[1] = de_value_uint(val_a.uint_array[1], (uint)((val_b >> 32) & 0xFFFFFFF));

            a.int_array[index] = val;

            val_a.uint_array[0] = en_value_uint(a.uint_array[0], (uint)(val_b & 0xFFFFFFF));
            val_a.uint_array[1] = en_value_uint(a.uint_array[1], (uint)((val_b >> 32) & 0xFFFFFFF));
        }
    }
    /// <summary>
    /// Each subclass exposes one view of its base as Value, so callers use obj.Value like a plain
    /// field while the storage stays encoded.
    /// </summary>
    public class ParamS_int : Param32S_value
    {
        public int Value
        { get { return ValueInt; } set { ValueInt = value; } }
    }
    public class ParamS_uint : Param32S_value
    {
        public uint Value
        { get { return ValueUint; } set { ValueUint = value; } }
    }

    public class ParamS_float : Param32S_value
    {
        public float Value
        { get { return ValueFloat; } set { ValueFloat = value; } }
    }

    public class ParamS_long : Param64S_value
    {
        public long Value
        { get { return ValueLong; } set { ValueLong = value; } }
    }
    public class ParamS_ulong : Param64S_value
    {
        public ulong Value
        { get { return ValueUlong; } set { ValueUlong = value; } }
    }
    public class ParamS_double : Param64S_value
    {
        public double Value
        { get { return ValueDouble; } set { ValueDouble = value; } }
    }
    /// <summary>
    /// Each element is its own ParamS_int with its own key, so equal values in two slots usually
    /// have different stored bits.
    /// </summary>
    public class ParamS_int_array
    {
        ParamS_int[] val_list;

        /// <summary>
        /// Creates and keys every element up front. A size of 0 gives an empty array, and a
        /// negative size throws OverflowException.
        /// </summary>
        public ParamS_int_array(int array_num)
        {
            val_list = new ParamS_int[array_num];
            for (int i = 0; i < val_list.Length; ++i)
                val_list[i] = new ParamS_int();
        }

        /// <summary>
        /// Out-of-range indices throw IndexOutOfRangeException from the inner array.
        /// </summary>
        public int this[int index]
        {
            get { return val_list[index].Value; }
            set { val_list[index].Value = value; }
        }
    }
}

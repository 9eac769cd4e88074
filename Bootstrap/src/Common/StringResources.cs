/*
 * Holds 147 text values as one masked UTF-8 byte table and hands each out through its own numbered
 * getter. The static constructor runs before any member is used: it fills the table and unmasks
 * every byte in place by XOR with its position and the constant 170. Each getter then passes a
 * fixed slot number, byte offset and byte length to Decode, which turns that slice into a string
 * and stores it in the slot. Later calls find the stored string and skip decoding. The slices lie
 * end to end, so the offsets, the lengths and the table contents must all change together.
 */
#pragma warning disable
namespace Common
{
    /// <summary>
    /// The class has only static members and no instance fields, so this layout and character-set
    /// setting has no instance data to arrange; all real work happens in the static constructor and
    /// the getters.
    /// </summary>
    [global::System.Runtime.InteropServices.StructLayoutAttribute(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet=global::System.Runtime.InteropServices.CharSet.Auto)]
    internal class StringResources
    {
        /// <summary>
        /// After the static constructor finishes, this holds plain UTF-8 bytes for all 147 values
        /// back to back; before that it holds masked bytes that decode to nothing meaningful.
        /// Decode reads it as it stands, so anything that changed these bytes after start-up would
        /// change every value not yet cached.
        /// </summary>
        internal static byte[] EncodedData;
        
        /// <summary>
        /// One slot per getter, indexed 0 to 146; a null slot means that value has not been decoded
        /// yet. Once a slot holds a string, even an empty one, the null-coalescing check in its
        /// getter treats it as filled and never decodes it again.
        /// </summary>
        internal static string[] StringCache;
        
        /// <summary>
        /// Shared by every getter: it decodes length bytes starting at offset, stores the result in
        /// slot index and returns it, so the first call and the cached calls give the same text.
        /// The caller must pass a slot inside the 147-entry cache and a slice inside the table, or
        /// the array access or GetString throws and nothing is cached.
        /// </summary>
        private static global::System.String Decode(global::System.Int32 index, global::System.Int32 offset, global::System.Int32 length)
        {
            // The length counts bytes, not characters, so a slice of n bytes gives at most n
            // characters and fewer when it holds multi-byte sequences. Each slice is decoded on
            // its own, so a slice edge that split a multi-byte sequence would turn the broken
            // bytes into replacement characters.
            global::System.String value = global::System.Text.Encoding.UTF8.GetString(global::Common.StringResources.EncodedData, offset, length);
            // The slot is written before the value is returned, so the next call to the same
            // getter finds it here. If two threads make the first call at the same moment, both
            // may decode and both write the slot; the strings they store have the same content.
            global::Common.StringResources.StringCache[index] = value;
            // Returning the fresh value lets each getter finish in a single expression whether or
            // not the slot was filled.
            return value;
        }
        public static global::System.String GetString0()
        {
            // The first slice starts at byte 0 and takes 14 bytes, bytes 0 to 13, so the next slot
            // begins at 14.
            return global::Common.StringResources.StringCache[0] ?? Decode(0, 0, 14);
        }
        public static global::System.String GetString1()
        {
            // Starts at 14, right where slot 0 ends, and takes 54 bytes: 14 + 54 = 68, the start
            // of slot 2.
            return global::Common.StringResources.StringCache[1] ?? Decode(1, 14, 54);
        }
        public static global::System.String GetString2()
        {
            // Bytes 68 to 120; 68 + 53 = 121 is where slot 3 picks up.
            return global::Common.StringResources.StringCache[2] ?? Decode(2, 68, 53);
        }
        public static global::System.String GetString3()
        {
            // 121 + 24 = 145, the offset that slot 4 uses.
            return global::Common.StringResources.StringCache[3] ?? Decode(3, 121, 24);
        }
        public static global::System.String GetString4()
        {
            // Covers bytes 145 to 167 and ends at 168, the start of slot 5.
            return global::Common.StringResources.StringCache[4] ?? Decode(4, 145, 23);
        }
        public static global::System.String GetString5()
        {
            // 168 + 21 = 189, so slot 6 starts right after this one.
            return global::Common.StringResources.StringCache[5] ?? Decode(5, 168, 21);
        }
        public static global::System.String GetString6()
        {
            // A 58-byte slice, bytes 189 to 246, so the next slice begins at 247.
            return global::Common.StringResources.StringCache[6] ?? Decode(6, 189, 58);
        }
        public static global::System.String GetString7()
        {
            // Bytes 247 to 267; slot 8 starts at 268 with the same 21-byte length.
            return global::Common.StringResources.StringCache[7] ?? Decode(7, 247, 21);
        }
        public static global::System.String GetString8()
        {
            // 268 + 21 = 289, the offset of slot 9.
            return global::Common.StringResources.StringCache[8] ?? Decode(8, 268, 21);
        }
        public static global::System.String GetString9()
        {
            // Ends at 289 + 18 = 307, where slot 10 starts.
            return global::Common.StringResources.StringCache[9] ?? Decode(9, 289, 18);
        }
        public static global::System.String GetString10()
        {
            // A 9-byte slice, bytes 307 to 315, so slot 11 starts at 316.
            return global::Common.StringResources.StringCache[10] ?? Decode(10, 307, 9);
        }
        public static global::System.String GetString11()
        {
            // 316 + 7 = 323, the offset slot 12 uses.
            return global::Common.StringResources.StringCache[11] ?? Decode(11, 316, 7);
        }
        public static global::System.String GetString12()
        {
            // Four bytes, 323 to 326, leaving 327 for the first of three one-byte slots.
            return global::Common.StringResources.StringCache[12] ?? Decode(12, 323, 4);
        }
        public static global::System.String GetString13()
        {
            // A single byte at 327. A byte below 0x80 decodes to one ASCII character; a byte of
            // 0x80 or more on its own is not valid UTF-8 and GetString yields the replacement
            // character.
            return global::Common.StringResources.StringCache[13] ?? Decode(13, 327, 1);
        }
        public static global::System.String GetString14()
        {
            // Another single byte, at position 328, handled the same way as slot 13 and cached
            // after the first call.
            return global::Common.StringResources.StringCache[14] ?? Decode(14, 328, 1);
        }
        public static global::System.String GetString15()
        {
            // The last of the three one-byte slices, at 329, so slot 16 starts at 330.
            return global::Common.StringResources.StringCache[15] ?? Decode(15, 329, 1);
        }
        public static global::System.String GetString16()
        {
            // At 140 bytes this is one of the longest slices, bytes 330 to 469; 330 + 140 = 470
            // starts slot 17.
            return global::Common.StringResources.StringCache[16] ?? Decode(16, 330, 140);
        }
        public static global::System.String GetString17()
        {
            // 470 + 38 = 508, the offset of slot 18.
            return global::Common.StringResources.StringCache[17] ?? Decode(17, 470, 38);
        }
        public static global::System.String GetString18()
        {
            // Bytes 508 to 530, so slot 19 begins at 531.
            return global::Common.StringResources.StringCache[18] ?? Decode(18, 508, 23);
        }
        public static global::System.String GetString19()
        {
            // 531 + 31 = 562, where slot 20 starts.
            return global::Common.StringResources.StringCache[19] ?? Decode(19, 531, 31);
        }
        public static global::System.String GetString20()
        {
            // Fourteen bytes, 562 to 575, then slot 21 at 576.
            return global::Common.StringResources.StringCache[20] ?? Decode(20, 562, 14);
        }
        public static global::System.String GetString21()
        {
            // 576 + 16 = 592, the start of slot 22.
            return global::Common.StringResources.StringCache[21] ?? Decode(21, 576, 16);
        }
        public static global::System.String GetString22()
        {
            // Bytes 592 to 605; slot 23 begins at 606.
            return global::Common.StringResources.StringCache[22] ?? Decode(22, 592, 14);
        }
        public static global::System.String GetString23()
        {
            // 606 + 15 = 621, the offset slot 24 uses.
            return global::Common.StringResources.StringCache[23] ?? Decode(23, 606, 15);
        }
        public static global::System.String GetString24()
        {
            // Bytes 621 to 636, so slot 25 starts at 637.
            return global::Common.StringResources.StringCache[24] ?? Decode(24, 621, 16);
        }
        public static global::System.String GetString25()
        {
            // 637 + 12 = 649, where slot 26 picks up.
            return global::Common.StringResources.StringCache[25] ?? Decode(25, 637, 12);
        }
        public static global::System.String GetString26()
        {
            // Eleven bytes, 649 to 659, then slot 27 at 660.
            return global::Common.StringResources.StringCache[26] ?? Decode(26, 649, 11);
        }
        public static global::System.String GetString27()
        {
            // 660 + 7 = 667, the start of slot 28.
            return global::Common.StringResources.StringCache[27] ?? Decode(27, 660, 7);
        }
        public static global::System.String GetString28()
        {
            // Bytes 667 to 675; slot 29 begins at 676.
            return global::Common.StringResources.StringCache[28] ?? Decode(28, 667, 9);
        }
        public static global::System.String GetString29()
        {
            // Only three bytes, 676 to 678, so slot 30 starts at 679.
            return global::Common.StringResources.StringCache[29] ?? Decode(29, 676, 3);
        }
        public static global::System.String GetString30()
        {
            // 679 + 5 = 684, the offset of slot 31.
            return global::Common.StringResources.StringCache[30] ?? Decode(30, 679, 5);
        }
        public static global::System.String GetString31()
        {
            // Bytes 684 to 690, leaving 691 for the long slice in slot 32.
            return global::Common.StringResources.StringCache[31] ?? Decode(31, 684, 7);
        }
        public static global::System.String GetString32()
        {
            // 112 bytes, 691 to 802; 691 + 112 = 803 starts slot 33.
            return global::Common.StringResources.StringCache[32] ?? Decode(32, 691, 112);
        }
        public static global::System.String GetString33()
        {
            // 803 + 12 = 815, where slot 34 begins.
            return global::Common.StringResources.StringCache[33] ?? Decode(33, 803, 12);
        }
        public static global::System.String GetString34()
        {
            // Bytes 815 to 833, so slot 35 starts at 834.
            return global::Common.StringResources.StringCache[34] ?? Decode(34, 815, 19);
        }
        public static global::System.String GetString35()
        {
            // 834 + 12 = 846, the offset of slot 36.
            return global::Common.StringResources.StringCache[35] ?? Decode(35, 834, 12);
        }
        public static global::System.String GetString36()
        {
            // Bytes 846 to 861; slot 37 starts at 862.
            return global::Common.StringResources.StringCache[36] ?? Decode(36, 846, 16);
        }
        public static global::System.String GetString37()
        {
            // 862 + 44 = 906, the start of slot 38.
            return global::Common.StringResources.StringCache[37] ?? Decode(37, 862, 44);
        }
        public static global::System.String GetString38()
        {
            // Bytes 906 to 940, so slot 39 begins at 941.
            return global::Common.StringResources.StringCache[38] ?? Decode(38, 906, 35);
        }
        public static global::System.String GetString39()
        {
            // A 74-byte slice, 941 to 1014; 941 + 74 = 1015 starts slot 40.
            return global::Common.StringResources.StringCache[39] ?? Decode(39, 941, 74);
        }
        public static global::System.String GetString40()
        {
            // 1015 + 32 = 1047, where slot 41 picks up.
            return global::Common.StringResources.StringCache[40] ?? Decode(40, 1015, 32);
        }
        public static global::System.String GetString41()
        {
            // Bytes 1047 to 1072, so slot 42 starts at 1073.
            return global::Common.StringResources.StringCache[41] ?? Decode(41, 1047, 26);
        }
        public static global::System.String GetString42()
        {
            // 1073 + 14 = 1087, the offset of slot 43.
            return global::Common.StringResources.StringCache[42] ?? Decode(42, 1073, 14);
        }
        public static global::System.String GetString43()
        {
            // Six bytes, 1087 to 1092, then slot 44 at 1093.
            return global::Common.StringResources.StringCache[43] ?? Decode(43, 1087, 6);
        }
        public static global::System.String GetString44()
        {
            // 1093 + 4 = 1097, the start of the 89-byte slice in slot 45.
            return global::Common.StringResources.StringCache[44] ?? Decode(44, 1093, 4);
        }
        public static global::System.String GetString45()
        {
            // Bytes 1097 to 1185; 1097 + 89 = 1186 starts slot 46.
            return global::Common.StringResources.StringCache[45] ?? Decode(45, 1097, 89);
        }
        public static global::System.String GetString46()
        {
            // 1186 + 9 = 1195, where slot 47 begins with the same length.
            return global::Common.StringResources.StringCache[46] ?? Decode(46, 1186, 9);
        }
        public static global::System.String GetString47()
        {
            // Bytes 1195 to 1203, so slot 48 starts at 1204.
            return global::Common.StringResources.StringCache[47] ?? Decode(47, 1195, 9);
        }
        public static global::System.String GetString48()
        {
            // 1204 + 5 = 1209, the offset of slot 49.
            return global::Common.StringResources.StringCache[48] ?? Decode(48, 1204, 5);
        }
        public static global::System.String GetString49()
        {
            // Bytes 1209 to 1213; slot 50 begins at 1214.
            return global::Common.StringResources.StringCache[49] ?? Decode(49, 1209, 5);
        }
        public static global::System.String GetString50()
        {
            // First of three 7-byte slices in a row: 1214 + 7 = 1221.
            return global::Common.StringResources.StringCache[50] ?? Decode(50, 1214, 7);
        }
        public static global::System.String GetString51()
        {
            // Bytes 1221 to 1227, so slot 52 starts at 1228.
            return global::Common.StringResources.StringCache[51] ?? Decode(51, 1221, 7);
        }
        public static global::System.String GetString52()
        {
            // 1228 + 7 = 1235, the start of the 3-byte slot 53.
            return global::Common.StringResources.StringCache[52] ?? Decode(52, 1228, 7);
        }
        public static global::System.String GetString53()
        {
            // Bytes 1235 to 1237, ending at 1238, where both slot 54 and slot 55 begin.
            return global::Common.StringResources.StringCache[53] ?? Decode(53, 1235, 3);
        }
        public static global::System.String GetString54()
        {
            // A zero-length slice: GetString returns an empty string for a count of 0, and it is
            // stored like any other value. An empty string is not null, so the null-coalescing
            // check treats the slot as filled and later calls return it without calling Decode.
            // Because it takes no bytes, slot 55 starts at the same offset, 1238.
            return global::Common.StringResources.StringCache[54] ?? Decode(54, 1238, 0);
        }
        public static global::System.String GetString55()
        {
            // Shares offset 1238 with slot 54, but since that slice is empty the two cover no
            // common byte; this one takes bytes 1238 to 1242.
            return global::Common.StringResources.StringCache[55] ?? Decode(55, 1238, 5);
        }
        public static global::System.String GetString56()
        {
            // One byte at 1243; as with the other one-byte slots, a value of 0x80 or more decodes
            // to the replacement character.
            return global::Common.StringResources.StringCache[56] ?? Decode(56, 1243, 1);
        }
        public static global::System.String GetString57()
        {
            // 1244 + 33 = 1277, the offset of slot 58.
            return global::Common.StringResources.StringCache[57] ?? Decode(57, 1244, 33);
        }
        public static global::System.String GetString58()
        {
            // An 83-byte slice, 1277 to 1359; slot 59 starts at 1360.
            return global::Common.StringResources.StringCache[58] ?? Decode(58, 1277, 83);
        }
        public static global::System.String GetString59()
        {
            // 1360 + 17 = 1377, where slot 60 begins.
            return global::Common.StringResources.StringCache[59] ?? Decode(59, 1360, 17);
        }
        public static global::System.String GetString60()
        {
            // Bytes 1377 to 1418, so slot 61 starts at 1419.
            return global::Common.StringResources.StringCache[60] ?? Decode(60, 1377, 42);
        }
        public static global::System.String GetString61()
        {
            // 99 bytes, 1419 to 1517; 1419 + 99 = 1518 starts slot 62.
            return global::Common.StringResources.StringCache[61] ?? Decode(61, 1419, 99);
        }
        public static global::System.String GetString62()
        {
            // 1518 + 28 = 1546, the offset of slot 63.
            return global::Common.StringResources.StringCache[62] ?? Decode(62, 1518, 28);
        }
        public static global::System.String GetString63()
        {
            // Bytes 1546 to 1586, so slot 64 begins at 1587.
            return global::Common.StringResources.StringCache[63] ?? Decode(63, 1546, 41);
        }
        public static global::System.String GetString64()
        {
            // 1587 + 15 = 1602, where slot 65 picks up.
            return global::Common.StringResources.StringCache[64] ?? Decode(64, 1587, 15);
        }
        public static global::System.String GetString65()
        {
            // Bytes 1602 to 1619; slot 66 starts at 1620.
            return global::Common.StringResources.StringCache[65] ?? Decode(65, 1602, 18);
        }
        public static global::System.String GetString66()
        {
            // 1620 + 11 = 1631, the start of slot 67.
            return global::Common.StringResources.StringCache[66] ?? Decode(66, 1620, 11);
        }
        public static global::System.String GetString67()
        {
            // Bytes 1631 to 1645, so slot 68 begins at 1646.
            return global::Common.StringResources.StringCache[67] ?? Decode(67, 1631, 15);
        }
        public static global::System.String GetString68()
        {
            // 1646 + 26 = 1672, the offset of slot 69.
            return global::Common.StringResources.StringCache[68] ?? Decode(68, 1646, 26);
        }
        public static global::System.String GetString69()
        {
            // Bytes 1672 to 1706; slot 70 starts at 1707.
            return global::Common.StringResources.StringCache[69] ?? Decode(69, 1672, 35);
        }
        public static global::System.String GetString70()
        {
            // 1707 + 14 = 1721, where slot 71 begins.
            return global::Common.StringResources.StringCache[70] ?? Decode(70, 1707, 14);
        }
        public static global::System.String GetString71()
        {
            // Bytes 1721 to 1732, so slot 72 starts at 1733.
            return global::Common.StringResources.StringCache[71] ?? Decode(71, 1721, 12);
        }
        public static global::System.String GetString72()
        {
            // 1733 + 21 = 1754, the offset of slot 73.
            return global::Common.StringResources.StringCache[72] ?? Decode(72, 1733, 21);
        }
        public static global::System.String GetString73()
        {
            // Bytes 1754 to 1783; slot 74 begins at 1784.
            return global::Common.StringResources.StringCache[73] ?? Decode(73, 1754, 30);
        }
        public static global::System.String GetString74()
        {
            // 1784 + 7 = 1791, the start of slot 75.
            return global::Common.StringResources.StringCache[74] ?? Decode(74, 1784, 7);
        }
        public static global::System.String GetString75()
        {
            // Bytes 1791 to 1804, so slot 76 starts at 1805.
            return global::Common.StringResources.StringCache[75] ?? Decode(75, 1791, 14);
        }
        public static global::System.String GetString76()
        {
            // 1805 + 42 = 1847, where slot 77 picks up.
            return global::Common.StringResources.StringCache[76] ?? Decode(76, 1805, 42);
        }
        public static global::System.String GetString77()
        {
            // Bytes 1847 to 1880; slot 78 starts at 1881.
            return global::Common.StringResources.StringCache[77] ?? Decode(77, 1847, 34);
        }
        public static global::System.String GetString78()
        {
            // 1881 + 16 = 1897, the offset of slot 79.
            return global::Common.StringResources.StringCache[78] ?? Decode(78, 1881, 16);
        }
        public static global::System.String GetString79()
        {
            // Bytes 1897 to 1945, so slot 80 begins at 1946.
            return global::Common.StringResources.StringCache[79] ?? Decode(79, 1897, 49);
        }
        public static global::System.String GetString80()
        {
            // 1946 + 37 = 1983, the start of slot 81.
            return global::Common.StringResources.StringCache[80] ?? Decode(80, 1946, 37);
        }
        public static global::System.String GetString81()
        {
            // Bytes 1983 to 2016; slot 82 starts at 2017 with the same 34-byte length.
            return global::Common.StringResources.StringCache[81] ?? Decode(81, 1983, 34);
        }
        public static global::System.String GetString82()
        {
            // 2017 + 34 = 2051, where slot 83 begins.
            return global::Common.StringResources.StringCache[82] ?? Decode(82, 2017, 34);
        }
        public static global::System.String GetString83()
        {
            // Bytes 2051 to 2082, so slot 84 starts at 2083.
            return global::Common.StringResources.StringCache[83] ?? Decode(83, 2051, 32);
        }
        public static global::System.String GetString84()
        {
            // An 83-byte slice, 2083 to 2165; 2083 + 83 = 2166 starts slot 85.
            return global::Common.StringResources.StringCache[84] ?? Decode(84, 2083, 83);
        }
        public static global::System.String GetString85()
        {
            // 91 bytes, 2166 to 2256, so slot 86 begins at 2257.
            return global::Common.StringResources.StringCache[85] ?? Decode(85, 2166, 91);
        }
        public static global::System.String GetString86()
        {
            // 2257 + 55 = 2312, the first of three 6-byte slices.
            return global::Common.StringResources.StringCache[86] ?? Decode(86, 2257, 55);
        }
        public static global::System.String GetString87()
        {
            // Bytes 2312 to 2317, then slot 88 at 2318.
            return global::Common.StringResources.StringCache[87] ?? Decode(87, 2312, 6);
        }
        public static global::System.String GetString88()
        {
            // 2318 + 6 = 2324, the start of slot 89.
            return global::Common.StringResources.StringCache[88] ?? Decode(88, 2318, 6);
        }
        public static global::System.String GetString89()
        {
            // Bytes 2324 to 2329, so slot 90 starts at 2330.
            return global::Common.StringResources.StringCache[89] ?? Decode(89, 2324, 6);
        }
        public static global::System.String GetString90()
        {
            // 2330 + 4 = 2334, the offset of slot 91.
            return global::Common.StringResources.StringCache[90] ?? Decode(90, 2330, 4);
        }
        public static global::System.String GetString91()
        {
            // Bytes 2334 to 2382; slot 92 begins at 2383.
            return global::Common.StringResources.StringCache[91] ?? Decode(91, 2334, 49);
        }
        public static global::System.String GetString92()
        {
            // 2383 + 39 = 2422, where slot 93 picks up.
            return global::Common.StringResources.StringCache[92] ?? Decode(92, 2383, 39);
        }
        public static global::System.String GetString93()
        {
            // Bytes 2422 to 2450, so slot 94 starts at 2451.
            return global::Common.StringResources.StringCache[93] ?? Decode(93, 2422, 29);
        }
        public static global::System.String GetString94()
        {
            // 2451 + 23 = 2474, the start of slot 95.
            return global::Common.StringResources.StringCache[94] ?? Decode(94, 2451, 23);
        }
        public static global::System.String GetString95()
        {
            // Five bytes, 2474 to 2478, then slot 96 at 2479.
            return global::Common.StringResources.StringCache[95] ?? Decode(95, 2474, 5);
        }
        public static global::System.String GetString96()
        {
            // 2479 + 10 = 2489, the offset of slot 97.
            return global::Common.StringResources.StringCache[96] ?? Decode(96, 2479, 10);
        }
        public static global::System.String GetString97()
        {
            // Bytes 2489 to 2499, so slot 98 begins at 2500.
            return global::Common.StringResources.StringCache[97] ?? Decode(97, 2489, 11);
        }
        public static global::System.String GetString98()
        {
            // 2500 + 37 = 2537, where slot 99 starts.
            return global::Common.StringResources.StringCache[98] ?? Decode(98, 2500, 37);
        }
        public static global::System.String GetString99()
        {
            // Bytes 2537 to 2543; slot 100 starts at 2544.
            return global::Common.StringResources.StringCache[99] ?? Decode(99, 2537, 7);
        }
        public static global::System.String GetString100()
        {
            // 2544 + 47 = 2591, the offset of slot 101.
            return global::Common.StringResources.StringCache[100] ?? Decode(100, 2544, 47);
        }
        public static global::System.String GetString101()
        {
            // Bytes 2591 to 2626, so slot 102 begins at 2627.
            return global::Common.StringResources.StringCache[101] ?? Decode(101, 2591, 36);
        }
        public static global::System.String GetString102()
        {
            // 2627 + 42 = 2669, the start of the longest slice, slot 103.
            return global::Common.StringResources.StringCache[102] ?? Decode(102, 2627, 42);
        }
        public static global::System.String GetString103()
        {
            // At 163 bytes, 2669 to 2831, this is the longest slice in the table; 2669 + 163 =
            // 2832 starts slot 104.
            return global::Common.StringResources.StringCache[103] ?? Decode(103, 2669, 163);
        }
        public static global::System.String GetString104()
        {
            // 2832 + 34 = 2866, where slot 105 begins.
            return global::Common.StringResources.StringCache[104] ?? Decode(104, 2832, 34);
        }
        public static global::System.String GetString105()
        {
            // 92 bytes, 2866 to 2957, so slot 106 starts at 2958.
            return global::Common.StringResources.StringCache[105] ?? Decode(105, 2866, 92);
        }
        public static global::System.String GetString106()
        {
            // 2958 + 37 = 2995, the offset of slot 107.
            return global::Common.StringResources.StringCache[106] ?? Decode(106, 2958, 37);
        }
        public static global::System.String GetString107()
        {
            // Bytes 2995 to 3023; slot 108 begins at 3024.
            return global::Common.StringResources.StringCache[107] ?? Decode(107, 2995, 29);
        }
        public static global::System.String GetString108()
        {
            // 3024 + 46 = 3070, where slot 109 starts.
            return global::Common.StringResources.StringCache[108] ?? Decode(108, 3024, 46);
        }
        public static global::System.String GetString109()
        {
            // Bytes 3070 to 3109, so the one-byte slot 110 sits at 3110.
            return global::Common.StringResources.StringCache[109] ?? Decode(109, 3070, 40);
        }
        public static global::System.String GetString110()
        {
            // A single byte at 3110, decoded like the other one-byte slots: one character either
            // way, the replacement character if the byte is 0x80 or more.
            return global::Common.StringResources.StringCache[110] ?? Decode(110, 3110, 1);
        }
        public static global::System.String GetString111()
        {
            // 3111 + 32 = 3143, the offset of slot 112.
            return global::Common.StringResources.StringCache[111] ?? Decode(111, 3111, 32);
        }
        public static global::System.String GetString112()
        {
            // Four bytes, 3143 to 3146, then slot 113 at 3147.
            return global::Common.StringResources.StringCache[112] ?? Decode(112, 3143, 4);
        }
        public static global::System.String GetString113()
        {
            // 3147 + 4 = 3151, the start of slot 114.
            return global::Common.StringResources.StringCache[113] ?? Decode(113, 3147, 4);
        }
        public static global::System.String GetString114()
        {
            // Bytes 3151 to 3162, so slot 115 begins at 3163.
            return global::Common.StringResources.StringCache[114] ?? Decode(114, 3151, 12);
        }
        public static global::System.String GetString115()
        {
            // 3163 + 4 = 3167, where slot 116 starts.
            return global::Common.StringResources.StringCache[115] ?? Decode(115, 3163, 4);
        }
        public static global::System.String GetString116()
        {
            // Bytes 3167 to 3178; slot 117 starts at 3179.
            return global::Common.StringResources.StringCache[116] ?? Decode(116, 3167, 12);
        }
        public static global::System.String GetString117()
        {
            // 3179 + 15 = 3194, the offset of slot 118.
            return global::Common.StringResources.StringCache[117] ?? Decode(117, 3179, 15);
        }
        public static global::System.String GetString118()
        {
            // Bytes 3194 to 3211, so slot 119 begins at 3212.
            return global::Common.StringResources.StringCache[118] ?? Decode(118, 3194, 18);
        }
        public static global::System.String GetString119()
        {
            // First of four 7-byte slices in a row: 3212 + 7 = 3219.
            return global::Common.StringResources.StringCache[119] ?? Decode(119, 3212, 7);
        }
        public static global::System.String GetString120()
        {
            // Bytes 3219 to 3225, then slot 121 at 3226.
            return global::Common.StringResources.StringCache[120] ?? Decode(120, 3219, 7);
        }
        public static global::System.String GetString121()
        {
            // 3226 + 7 = 3233, the start of slot 122.
            return global::Common.StringResources.StringCache[121] ?? Decode(121, 3226, 7);
        }
        public static global::System.String GetString122()
        {
            // Bytes 3233 to 3239, so slot 123 starts at 3240.
            return global::Common.StringResources.StringCache[122] ?? Decode(122, 3233, 7);
        }
        public static global::System.String GetString123()
        {
            // 3240 + 6 = 3246, the offset of slot 124.
            return global::Common.StringResources.StringCache[123] ?? Decode(123, 3240, 6);
        }
        public static global::System.String GetString124()
        {
            // Bytes 3246 to 3254; slot 125 begins at 3255.
            return global::Common.StringResources.StringCache[124] ?? Decode(124, 3246, 9);
        }
        public static global::System.String GetString125()
        {
            // 3255 + 11 = 3266, where slot 126 starts.
            return global::Common.StringResources.StringCache[125] ?? Decode(125, 3255, 11);
        }
        public static global::System.String GetString126()
        {
            // Bytes 3266 to 3281, so slot 127 starts at 3282.
            return global::Common.StringResources.StringCache[126] ?? Decode(126, 3266, 16);
        }
        public static global::System.String GetString127()
        {
            // 3282 + 7 = 3289, the offset of slot 128.
            return global::Common.StringResources.StringCache[127] ?? Decode(127, 3282, 7);
        }
        public static global::System.String GetString128()
        {
            // Bytes 3289 to 3297; slot 129 begins at 3298.
            return global::Common.StringResources.StringCache[128] ?? Decode(128, 3289, 9);
        }
        public static global::System.String GetString129()
        {
            // 3298 + 5 = 3303, the start of slot 130.
            return global::Common.StringResources.StringCache[129] ?? Decode(129, 3298, 5);
        }
        public static global::System.String GetString130()
        {
            // Bytes 3303 to 3309, so slot 131 starts at 3310.
            return global::Common.StringResources.StringCache[130] ?? Decode(130, 3303, 7);
        }
        public static global::System.String GetString131()
        {
            // 3310 + 9 = 3319, where slot 132 picks up.
            return global::Common.StringResources.StringCache[131] ?? Decode(131, 3310, 9);
        }
        public static global::System.String GetString132()
        {
            // Bytes 3319 to 3325; slot 133 starts at 3326.
            return global::Common.StringResources.StringCache[132] ?? Decode(132, 3319, 7);
        }
        public static global::System.String GetString133()
        {
            // 3326 + 7 = 3333, the offset of slot 134.
            return global::Common.StringResources.StringCache[133] ?? Decode(133, 3326, 7);
        }
        public static global::System.String GetString134()
        {
            // Bytes 3333 to 3341, so slot 135 begins at 3342.
            return global::Common.StringResources.StringCache[134] ?? Decode(134, 3333, 9);
        }
        public static global::System.String GetString135()
        {
            // 3342 + 7 = 3349, the start of slot 136.
            return global::Common.StringResources.StringCache[135] ?? Decode(135, 3342, 7);
        }
        public static global::System.String GetString136()
        {
            // Bytes 3349 to 3357; slot 137 starts at 3358.
            return global::Common.StringResources.StringCache[136] ?? Decode(136, 3349, 9);
        }
        public static global::System.String GetString137()
        {
            // 3358 + 5 = 3363, the offset of slot 138.
            return global::Common.StringResources.StringCache[137] ?? Decode(137, 3358, 5);
        }
        public static global::System.String GetString138()
        {
            // 65 bytes, 3363 to 3427, so slot 139 begins at 3428.
            return global::Common.StringResources.StringCache[138] ?? Decode(138, 3363, 65);
        }
        public static global::System.String GetString139()
        {
            // 3428 + 11 = 3439, where slot 140 starts.
            return global::Common.StringResources.StringCache[139] ?? Decode(139, 3428, 11);
        }
        public static global::System.String GetString140()
        {
            // Bytes 3439 to 3443; slot 141 starts at 3444.
            return global::Common.StringResources.StringCache[140] ?? Decode(140, 3439, 5);
        }
        public static global::System.String GetString141()
        {
            // A 75-byte slice, 3444 to 3518; 3444 + 75 = 3519 starts slot 142.
            return global::Common.StringResources.StringCache[141] ?? Decode(141, 3444, 75);
        }
        public static global::System.String GetString142()
        {
            // 3519 + 34 = 3553, the offset of slot 143.
            return global::Common.StringResources.StringCache[142] ?? Decode(142, 3519, 34);
        }
        public static global::System.String GetString143()
        {
            // Bytes 3553 to 3557, so slot 144 begins at 3558.
            return global::Common.StringResources.StringCache[143] ?? Decode(143, 3553, 5);
        }
        public static global::System.String GetString144()
        {
            // 3558 + 21 = 3579, where slot 145 starts.
            return global::Common.StringResources.StringCache[144] ?? Decode(144, 3558, 21);
        }
        public static global::System.String GetString145()
        {
            // 63 bytes, 3579 to 3641, leaving 3642 for the last slot.
            return global::Common.StringResources.StringCache[145] ?? Decode(145, 3579, 63);
        }
        public static global::System.String GetString146()
        {
            // The last slice covers bytes 3642 to 3648, so the table must hold at least 3649
            // bytes; a shorter table would make GetString throw ArgumentOutOfRangeException here
            // instead of returning a value.
            return global::Common.StringResources.StringCache[146] ?? Decode(146, 3642, 7);
        }
        
        /// <summary>
        /// The runtime runs this once, before the first access to any static member, so every
        /// getter sees an allocated cache and an already unmasked table. Running the unmasking a
        /// second time would mask the bytes again, because XOR with the same value undoes itself.
        /// </summary>
        static StringResources()
        {
            // The size, 147, matches the getters GetString0 through GetString146. Every element
            // starts out null, which the getters read as "not decoded yet".
            global::Common.StringResources.StringCache = new global::System.String[147];
            // These are the masked bytes, and each one's mask depends on its position in the
            // array. Inserting or removing a byte would shift the mask of every later byte and
            // move every later slice, so the literal and the offset and length pairs in the
            // getters can only be changed together.
            global::Common.StringResources.EncodedData = new byte[]{
                (byte)209, (byte)208, (byte)136, (byte)198, (byte)197, (byte)143, (byte)145, (byte)141, (byte)217, (byte)147, (byte)221, (byte)129, (byte)219, (byte)218, (byte)223, (byte)222, 
                (byte)154, (byte)203, (byte)215, (byte)215, (byte)217, (byte)159, (byte)129, (byte)157, (byte)201, (byte)131, (byte)205, (byte)157, (byte)150, (byte)193, (byte)209, (byte)199, 
                (byte)249, (byte)226, (byte)231, (byte)231, (byte)174, (byte)178, (byte)172, (byte)246, (byte)179, (byte)254, (byte)172, (byte)161, (byte)246, (byte)245, (byte)235, (byte)241, 
                (byte)245, (byte)248, (byte)247, (byte)245, (byte)200, (byte)250, (byte)238, (byte)238, (byte)251, (byte)252, (byte)254, (byte)177, (byte)171, (byte)183, (byte)239, (byte)167, 
                (byte)151, (byte)203, (byte)149, (byte)148, (byte)149, (byte)148, (byte)204, (byte)142, (byte)151, (byte)144, (byte)148, (byte)142, (byte)139, (byte)130, (byte)150, (byte)197, 
                (byte)199, (byte)219, (byte)131, (byte)201, (byte)131, (byte)211, (byte)220, (byte)152, (byte)138, (byte)131, (byte)153, (byte)131, (byte)147, (byte)132, (byte)181, (byte)129, 
                (byte)234, (byte)246, (byte)232, (byte)178, (byte)255, (byte)178, (byte)224, (byte)237, (byte)164, (byte)166, (byte)161, (byte)181, (byte)179, (byte)181, (byte)161, (byte)182, 
                (byte)250, (byte)230, (byte)248, (byte)162, (byte)236, (byte)162, (byte)252, (byte)160, (byte)175, (byte)168, (byte)171, (byte)241, (byte)181, (byte)178, (byte)166, (byte)161, 
                (byte)67, (byte)77, (byte)65, (byte)74, (byte)79, (byte)91, (byte)73, (byte)94, (byte)2, (byte)30, (byte)0, (byte)90, (byte)22, (byte)90, (byte)4, (byte)88, 
                (byte)71, (byte)64, (byte)67, (byte)25, (byte)93, (byte)90, (byte)78, (byte)73, (byte)91, (byte)85, (byte)89, (byte)82, (byte)87, (byte)67, (byte)81, (byte)21, 
                (byte)55, (byte)43, (byte)115, (byte)57, (byte)115, (byte)47, (byte)113, (byte)112, (byte)121, (byte)120, (byte)32, (byte)114, (byte)111, (byte)96, (byte)106, (byte)100, 
                (byte)110, (byte)110, (byte)106, (byte)124, (byte)62, (byte)34, (byte)60, (byte)102, (byte)34, (byte)110, (byte)48, (byte)108, (byte)107, (byte)108, (byte)111, (byte)53, 
                (byte)25, (byte)2, (byte)15, (byte)7, (byte)15, (byte)27, (byte)25, (byte)31, (byte)7, (byte)67, (byte)93, (byte)65, (byte)29, (byte)87, (byte)25, (byte)73, 
                (byte)90, (byte)24, (byte)29, (byte)11, (byte)10, (byte)22, (byte)26, (byte)20, (byte)17, (byte)18, (byte)4, (byte)20, (byte)86, (byte)74, (byte)84, (byte)14, 
                (byte)123, (byte)54, (byte)100, (byte)105, (byte)58, (byte)39, (byte)57, (byte)32, (byte)32, (byte)51, (byte)50, (byte)40, (byte)40, (byte)51, (byte)100, (byte)120, 
                (byte)122, (byte)32, (byte)106, (byte)36, (byte)126, (byte)34, (byte)33, (byte)38, (byte)41, (byte)115, (byte)53, (byte)63, (byte)53, (byte)37, (byte)45, (byte)37, 
                (byte)222, (byte)206, (byte)204, (byte)137, (byte)147, (byte)143, (byte)215, (byte)157, (byte)223, (byte)131, (byte)221, (byte)220, (byte)221, (byte)220, (byte)132, (byte)193, 
                (byte)223, (byte)216, (byte)202, (byte)192, (byte)206, (byte)203, (byte)217, (byte)217, (byte)146, (byte)142, (byte)144, (byte)202, (byte)134, (byte)202, (byte)148, (byte)200, 
                (byte)247, (byte)240, (byte)243, (byte)169, (byte)250, (byte)224, (byte)231, (byte)232, (byte)236, (byte)240, (byte)160, (byte)188, (byte)166, (byte)252, (byte)180, (byte)248, 
                (byte)186, (byte)230, (byte)229, (byte)208, (byte)221, (byte)203, (byte)223, (byte)239, (byte)235, (byte)227, (byte)228, (byte)254, (byte)229, (byte)242, (byte)231, (byte)230, 
                (byte)131, (byte)132, (byte)134, (byte)199, (byte)130, (byte)134, (byte)143, (byte)130, (byte)232, (byte)204, (byte)48, (byte)122, (byte)54, (byte)95, (byte)53, (byte)99, 
                (byte)42, (byte)78, (byte)40, (byte)68, (byte)46, (byte)72, (byte)44, (byte)69, (byte)35, (byte)124, (byte)208, (byte)33, (byte)75, (byte)39, (byte)65, (byte)213, 
                (byte)26, (byte)123, (byte)24, (byte)115, (byte)31, (byte)77, (byte)28, (byte)117, (byte)18, (byte)113, (byte)16, (byte)121, (byte)23, (byte)71, (byte)20, (byte)123, 
                (byte)10, (byte)105, (byte)8, (byte)105, (byte)14, (byte)98, (byte)12, (byte)109, (byte)252, (byte)243, (byte)0, (byte)67, (byte)7, (byte)92, (byte)4, (byte)98, 
                (byte)250, (byte)149, (byte)248, (byte)155, (byte)254, (byte)151, (byte)253, (byte)175, (byte)242, (byte)150, (byte)0, (byte)64, (byte)81, (byte)70, (byte)77, (byte)81, 
                (byte)26, (byte)114, (byte)91, (byte)77, (byte)125, (byte)77, (byte)69, (byte)77, (byte)70, (byte)92, (byte)30, (byte)88, (byte)88, (byte)94, (byte)64, (byte)29, 
                (byte)102, (byte)98, (byte)107, (byte)108, (byte)96, (byte)124, (byte)105, (byte)89, (byte)109, (byte)104, (byte)101, (byte)111, (byte)47, (byte)39, (byte)212, (byte)186, 
                (byte)202, (byte)174, (byte)201, (byte)153, (byte)206, (byte)170, (byte)204, (byte)169, (byte)50, (byte)195, (byte)168, (byte)192, (byte)151, (byte)199, (byte)171, (byte)197, 
                (byte)212, (byte)187, (byte)211, (byte)184, (byte)226, (byte)191, (byte)219, (byte)189, (byte)220, (byte)179, (byte)210, (byte)177, (byte)214, (byte)183, (byte)217, (byte)181, 
                (byte)194, (byte)171, (byte)205, (byte)169, (byte)194, (byte)81, (byte)63, (byte)18, (byte)7, (byte)31, (byte)20, (byte)81, (byte)24, (byte)24, (byte)0, (byte)85, 
                (byte)37, (byte)59, (byte)45, (byte)39, (byte)110, (byte)60, (byte)56, (byte)34, (byte)48, (byte)38, (byte)96, (byte)58, (byte)8, (byte)38, (byte)41, (byte)32, 
                (byte)39, (byte)116, (byte)35, (byte)21, (byte)49, (byte)60, (byte)61, (byte)41, (byte)59, (byte)60, (byte)62, (byte)44, (byte)21, (byte)50, (byte)38, (byte)33, 
                (byte)195, (byte)205, (byte)193, (byte)202, (byte)207, (byte)219, (byte)201, (byte)141, (byte)204, (byte)204, (byte)212, (byte)129, (byte)192, (byte)200, (byte)209, (byte)203, 
                (byte)222, (byte)129, (byte)152, (byte)240, (byte)211, (byte)207, (byte)211, (byte)207, (byte)198, (byte)214, (byte)212, (byte)145, (byte)213, (byte)210, (byte)198, (byte)193, 
                (byte)227, (byte)237, (byte)225, (byte)234, (byte)239, (byte)251, (byte)233, (byte)183, (byte)162, (byte)248, (byte)211, (byte)244, (byte)228, (byte)237, (byte)225, (byte)230, 
                (byte)238, (byte)230, (byte)219, (byte)236, (byte)236, (byte)237, (byte)249, (byte)243, (byte)230, (byte)198, (byte)227, (byte)244, (byte)228, (byte)184, (byte)217, (byte)236, 
                (byte)174, (byte)130, (byte)143, (byte)128, (byte)154, (byte)142, (byte)128, (byte)190, (byte)139, (byte)132, (byte)142, (byte)128, (byte)146, (byte)146, (byte)150, (byte)128, 
                (byte)180, (byte)148, (byte)150, (byte)171, (byte)155, (byte)143, (byte)137, (byte)153, (byte)155, (byte)146, (byte)132, (byte)152, (byte)153, (byte)153, (byte)191, (byte)144, 
                (byte)179, (byte)142, (byte)166, (byte)170, (byte)167, (byte)191, (byte)164, (byte)168, (byte)176, (byte)174, (byte)165, (byte)175, (byte)178, (byte)131, (byte)165, (byte)177, 
                (byte)187, (byte)158, (byte)182, (byte)186, (byte)183, (byte)175, (byte)180, (byte)184, (byte)160, (byte)190, (byte)181, (byte)191, (byte)162, (byte)156, (byte)177, (byte)172, 
                (byte)107, (byte)76, (byte)90, (byte)76, (byte)75, (byte)66, (byte)73, (byte)67, (byte)86, (byte)104, (byte)69, (byte)88, (byte)101, (byte)66, (byte)86, (byte)81, 
                (byte)105, (byte)82, (byte)95, (byte)87, (byte)125, (byte)77, (byte)80, (byte)110, (byte)91, (byte)84, (byte)94, (byte)3, (byte)24, (byte)2, (byte)26, (byte)7, 
                (byte)51, (byte)37, (byte)57, (byte)62, (byte)92, (byte)92, (byte)77, (byte)72, (byte)65, (byte)71, (byte)83, (byte)64, (byte)83, (byte)105, (byte)111, (byte)107, 
                (byte)117, (byte)108, (byte)118, (byte)201, (byte)137, (byte)207, (byte)172, (byte)205, (byte)168, (byte)194, (byte)144, (byte)192, (byte)157, (byte)198, (byte)150, (byte)196, 
                (byte)225, (byte)187, (byte)209, (byte)73, (byte)190, (byte)213, (byte)188, (byte)214, (byte)179, (byte)237, (byte)177, (byte)230, (byte)70, (byte)183, (byte)217, (byte)181, 
                (byte)207, (byte)91, (byte)168, (byte)196, (byte)174, (byte)207, (byte)172, (byte)196, (byte)162, (byte)199, (byte)160, (byte)196, (byte)166, (byte)202, (byte)84, (byte)165, 
                (byte)242, (byte)155, (byte)243, (byte)153, (byte)246, (byte)111, (byte)156, (byte)253, (byte)146, (byte)248, (byte)144, (byte)242, (byte)150, (byte)249, (byte)149, (byte)197, 
                (byte)138, (byte)227, (byte)137, (byte)219, (byte)142, (byte)227, (byte)124, (byte)141, (byte)232, (byte)131, (byte)235, (byte)128, (byte)216, (byte)134, (byte)211, (byte)133, 
                (byte)26, (byte)139, (byte)120, (byte)20, (byte)126, (byte)26, (byte)140, (byte)125, (byte)29, (byte)115, (byte)30, (byte)113, (byte)18, (byte)119, (byte)16, (byte)117, 
                (byte)15, (byte)106, (byte)56, (byte)105, (byte)8, (byte)111, (byte)4, (byte)109, (byte)0, (byte)99, (byte)0, (byte)97, (byte)3, (byte)102, (byte)54, (byte)100, 
                (byte)11, (byte)90, (byte)7, (byte)218, (byte)227, (byte)238, (byte)254, (byte)249, (byte)193, (byte)226, (byte)242, (byte)229, (byte)214, (byte)238, (byte)234, (byte)230, 
                (byte)242, (byte)233, (byte)247, (byte)244, (byte)251, (byte)178, (byte)249, (byte)229, (byte)230, (byte)246, (byte)254, (byte)226, (byte)255, (byte)248, (byte)250, (byte)175, 
                (byte)197, (byte)196, (byte)141, (byte)145, (byte)154, (byte)138, (byte)130, (byte)158, (byte)139, (byte)140, (byte)142, (byte)219, (byte)201, (byte)200, (byte)137, (byte)138, 
                (byte)128, (byte)214, (byte)157, (byte)129, (byte)138, (byte)154, (byte)146, (byte)142, (byte)155, (byte)156, (byte)158, (byte)203, (byte)217, (byte)216, (byte)184, (byte)156, 
                (byte)169, (byte)174, (byte)166, (byte)186, (byte)171, (byte)239, (byte)190, (byte)168, (byte)177, (byte)183, (byte)175, (byte)179, (byte)163, (byte)163, (byte)228, (byte)163, 
                (byte)168, (byte)180, (byte)181, (byte)249, (byte)189, (byte)190, (byte)191, (byte)181, (byte)183, (byte)233, (byte)240, (byte)190, (byte)164, (byte)190, (byte)179, (byte)188, 
                (byte)68, (byte)22, (byte)83, (byte)102, (byte)92, (byte)70, (byte)75, (byte)68, (byte)76, (byte)94, (byte)240, (byte)191, (byte)247, (byte)165, (byte)245, (byte)164, 
                (byte)235, (byte)184, (byte)233, (byte)187, (byte)239, (byte)190, (byte)237, (byte)191, (byte)226, (byte)129, (byte)225, (byte)178, (byte)230, (byte)130, (byte)229, (byte)183, 
                (byte)42, (byte)103, (byte)97, (byte)106, (byte)107, (byte)97, (byte)127, (byte)104, (byte)86, (byte)108, (byte)107, (byte)100, (byte)104, (byte)75, (byte)109, (byte)102, 
                (byte)127, (byte)117, (byte)107, (byte)124, (byte)62, (byte)126, (byte)127, (byte)105, (byte)123, (byte)101, (byte)113, (byte)101, (byte)115, (byte)115, (byte)46, (byte)53, 
                (byte)9, (byte)30, (byte)27, (byte)29, (byte)1, (byte)2, (byte)9, (byte)31, (byte)95, (byte)24, (byte)35, (byte)20, (byte)21, (byte)19, (byte)11, (byte)8, 
                (byte)31, (byte)9, (byte)5, (byte)89, (byte)17, (byte)13, (byte)21, (byte)26, (byte)27, (byte)29, (byte)77, (byte)10, (byte)57, (byte)5, (byte)29, (byte)18, 
                (byte)35, (byte)37, (byte)53, (byte)105, (byte)43, (byte)55, (byte)60, (byte)36, (byte)48, (byte)38, (byte)51, (byte)124, (byte)61, (byte)2, (byte)60, (byte)53, 
                (byte)51, (byte)41, (byte)61, (byte)42, (byte)100, (byte)59, (byte)33, (byte)17, (byte)59, (byte)48, (byte)53, (byte)63, (byte)37, (byte)50, (byte)116, (byte)35, 
                (byte)203, (byte)199, (byte)193, (byte)205, (byte)207, (byte)219, (byte)197, (byte)194, (byte)204, (byte)131, (byte)198, (byte)192, (byte)207, (byte)203, (byte)193, (byte)193, 
                (byte)128, (byte)155, (byte)195, (byte)244, (byte)205, (byte)216, (byte)193, (byte)237, (byte)249, (byte)240, (byte)227, (byte)146, (byte)135, (byte)134, (byte)148, (byte)208, 
                (byte)228, (byte)254, (byte)229, (byte)236, (byte)252, (byte)238, (byte)248, (byte)228, (byte)237, (byte)237, (byte)160, (byte)231, (byte)231, (byte)238, (byte)232, (byte)224, 
                (byte)254, (byte)214, (byte)241, (byte)234, (byte)237, (byte)246, (byte)242, (byte)250, (byte)178, (byte)227, (byte)241, (byte)227, (byte)247, (byte)250, (byte)231, (byte)197, 
                (byte)161, (byte)168, (byte)187, (byte)216, (byte)223, (byte)191, (byte)175, (byte)190, (byte)161, (byte)51, (byte)114, (byte)48, (byte)99, (byte)55, (byte)90, (byte)53, 
                (byte)78, (byte)219, (byte)40, (byte)70, (byte)46, (byte)65, (byte)220, (byte)44, (byte)115, (byte)35, (byte)69, (byte)32, (byte)118, (byte)38, (byte)118, (byte)37, 
                (byte)114, (byte)26, (byte)76, (byte)25, (byte)118, (byte)31, (byte)118, (byte)29, (byte)114, (byte)18, (byte)66, (byte)16, (byte)69, (byte)231, (byte)20, (byte)122, 
                (byte)10, (byte)101, (byte)8, (byte)109, (byte)14, (byte)107, (byte)12, (byte)104, (byte)3, (byte)83, (byte)0, (byte)103, (byte)6, (byte)111, (byte)4, (byte)103, 
                (byte)250, (byte)155, (byte)248, (byte)156, (byte)255, (byte)173, (byte)12, (byte)252, (byte)160, (byte)243, (byte)158, (byte)241, (byte)157, (byte)246, (byte)168, (byte)245, 
                (byte)128, (byte)235, (byte)134, (byte)25, (byte)108, (byte)108, (byte)125, (byte)16, (byte)226, (byte)137, (byte)224, (byte)138, (byte)231, (byte)185, (byte)229, (byte)178, 
                (byte)218, (byte)179, (byte)80, (byte)72, (byte)74, (byte)74, (byte)95, (byte)32, (byte)64, (byte)70, (byte)83, (byte)81, (byte)71, (byte)67, (byte)65, (byte)86, 
                (byte)55, (byte)89, (byte)93, (byte)74, (byte)70, (byte)94, (byte)88, (byte)88, (byte)65, (byte)67, (byte)81, (byte)85, (byte)83, (byte)68, (byte)76, (byte)84, 
                (byte)46, (byte)46, (byte)59, (byte)68, (byte)58, (byte)55, (byte)33, (byte)33, (byte)38, (byte)48, (byte)41, (byte)38, (byte)54, (byte)38, (byte)32, (byte)32, 
                (byte)41, (byte)86, (byte)44, (byte)33, (byte)51, (byte)51, (byte)77, (byte)83, (byte)66, (byte)93, (byte)64, (byte)13, (byte)166, (byte)213, (byte)164, (byte)203, 
                (byte)154, (byte)241, (byte)152, (byte)252, (byte)158, (byte)242, (byte)108, (byte)157, (byte)255, (byte)147, (byte)245, (byte)145, (byte)242, (byte)151, (byte)250, (byte)148, 
                (byte)219, (byte)138, (byte)218, (byte)136, (byte)221, (byte)143, (byte)227, (byte)141, (byte)231, (byte)131, (byte)237, (byte)107, (byte)118, (byte)135, (byte)245, (byte)133, 
                (byte)31, (byte)122, (byte)40, (byte)120, (byte)44, (byte)127, (byte)20, (byte)124, (byte)38, (byte)115, (byte)24, (byte)113, (byte)28, (byte)119, (byte)20, (byte)116, 
                (byte)56, (byte)155, (byte)104, (byte)4, (byte)110, (byte)10, (byte)156, (byte)109, (byte)10, (byte)99, (byte)12, (byte)97, (byte)3, (byte)103, (byte)1, (byte)100, 
                (byte)8, (byte)171, (byte)218, (byte)218, (byte)207, (byte)162, (byte)92, (byte)55, (byte)82, (byte)56, (byte)81, (byte)15, (byte)87, (byte)0, (byte)84, (byte)53, 
                (byte)186, (byte)75, (byte)44, (byte)73, (byte)37, (byte)78, (byte)19, (byte)189, (byte)66, (byte)39, (byte)64, (byte)36, (byte)71, (byte)31, (byte)68, (byte)45, 
                (byte)59, (byte)111, (byte)57, (byte)105, (byte)62, (byte)81, (byte)60, (byte)95, (byte)50, (byte)83, (byte)48, (byte)92, (byte)54, (byte)95, (byte)53, (byte)106, 
                (byte)170, (byte)184, (byte)215, (byte)170, (byte)189, (byte)223, (byte)137, (byte)147, (byte)147, (byte)133, (byte)145, (byte)152, (byte)154, (byte)150, (byte)150, (byte)153, 
                (byte)175, (byte)155, (byte)139, (byte)230, (byte)157, (byte)140, (byte)246, (byte)237, (byte)176, (byte)166, (byte)161, (byte)165, (byte)163, (byte)181, (byte)228, (byte)190, 
                (byte)136, (byte)190, (byte)185, (byte)189, (byte)187, (byte)173, (byte)161, (byte)253, (byte)188, (byte)188, (byte)164, (byte)241, (byte)163, (byte)164, (byte)181, (byte)183, 
                (byte)70, (byte)78, (byte)18, (byte)9, (byte)85, (byte)106, (byte)94, (byte)95, (byte)77, (byte)81, (byte)93, (byte)113, (byte)101, (byte)8, (byte)119, (byte)102, 
                (byte)0, (byte)27, (byte)67, (byte)107, (byte)91, (byte)94, (byte)88, (byte)88, (byte)64, (byte)78, (byte)16, (byte)211, (byte)182, (byte)163, (byte)20, (byte)116, 
                (byte)94, (byte)89, (byte)40, (byte)217, (byte)179, (byte)223, (byte)185, (byte)45, (byte)211, (byte)130, (byte)208, (byte)191, (byte)214, (byte)185, (byte)213, (byte)135, 
                (byte)202, (byte)169, (byte)200, (byte)172, (byte)207, (byte)157, (byte)205, (byte)156, (byte)195, (byte)145, (byte)192, (byte)163, (byte)199, (byte)148, (byte)196, (byte)160, 
                (byte)187, (byte)233, (byte)72, (byte)185, (byte)209, (byte)191, (byte)210, (byte)189, (byte)214, (byte)179, (byte)212, (byte)177, (byte)211, (byte)182, (byte)228, (byte)181, 
                (byte)204, (byte)171, (byte)192, (byte)169, (byte)204, (byte)175, (byte)204, (byte)173, (byte)199, (byte)163, (byte)204, (byte)160, (byte)253, (byte)167, (byte)200, (byte)85, 
                (byte)155, (byte)201, (byte)152, (byte)247, (byte)158, (byte)245, (byte)156, (byte)248, (byte)146, (byte)254, (byte)144, (byte)241, (byte)150, (byte)251, (byte)20, (byte)6, 
                (byte)117, (byte)8, (byte)27, (byte)99, (byte)126, (byte)36, (byte)14, (byte)56, (byte)51, (byte)55, (byte)53, (byte)35, (byte)43, (byte)119, (byte)182, (byte)213, 
                (byte)62, (byte)139, (byte)211, (byte)251, (byte)203, (byte)206, (byte)223, (byte)194, (byte)204, (byte)222, (byte)240, (byte)226, (byte)137, (byte)244, (byte)231, (byte)133, 
                (byte)223, (byte)213, (byte)205, (byte)212, (byte)219, (byte)205, (byte)221, (byte)201, (byte)219, (byte)220, (byte)222, (byte)145, (byte)197, (byte)220, (byte)221, (byte)197, 
                (byte)250, (byte)238, (byte)236, (byte)169, (byte)252, (byte)234, (byte)237, (byte)233, (byte)231, (byte)241, (byte)160, (byte)250, (byte)212, (byte)226, (byte)229, (byte)225, 
                (byte)255, (byte)233, (byte)229, (byte)250, (byte)255, (byte)237, (byte)248, (byte)167, (byte)178, (byte)232, (byte)221, (byte)244, (byte)229, (byte)228, (byte)245, (byte)242, 
                (byte)143, (byte)150, (byte)152, (byte)130, (byte)141, (byte)156, (byte)221, (byte)220, (byte)204, (byte)128, (byte)143, (byte)143, (byte)128, (byte)142, (byte)131, (byte)203, 
                (byte)144, (byte)136, (byte)151, (byte)151, (byte)172, (byte)138, (byte)136, (byte)146, (byte)153, (byte)150, (byte)158, (byte)209, (byte)179, (byte)180, (byte)164, (byte)135, 
                (byte)190, (byte)155, (byte)131, (byte)138, (byte)157, (byte)254, (byte)253, (byte)136, (byte)129, (byte)147, (byte)238, (byte)165, (byte)170, (byte)171, (byte)235, (byte)176, 
                (byte)169, (byte)169, (byte)247, (byte)181, (byte)183, (byte)189, (byte)243, (byte)177, (byte)187, (byte)177, (byte)162, (byte)165, (byte)166, (byte)188, (byte)183, (byte)166, 
                (byte)27, (byte)26, (byte)77, (byte)74, (byte)94, (byte)1, (byte)95, (byte)66, (byte)13, (byte)86, (byte)83, (byte)83, (byte)9, (byte)75, (byte)75, (byte)70, 
                (byte)91, (byte)87, (byte)23, (byte)85, (byte)87, (byte)93, (byte)19, (byte)81, (byte)91, (byte)81, (byte)66, (byte)69, (byte)70, (byte)92, (byte)87, (byte)70, 
                (byte)59, (byte)58, (byte)109, (byte)106, (byte)126, (byte)33, (byte)104, (byte)116, (byte)110, (byte)106, (byte)98, (byte)82, (byte)103, (byte)97, (byte)97, (byte)75, 
                (byte)127, (byte)111, (byte)56, (byte)124, (byte)74, (byte)112, (byte)119, (byte)120, (byte)124, (byte)118, (byte)68, (byte)65, (byte)93, (byte)84, (byte)71, (byte)36, 
                (byte)91, (byte)69, (byte)12, (byte)5, (byte)2, (byte)64, (byte)25, (byte)30, (byte)16, (byte)76, (byte)12, (byte)8, (byte)4, (byte)72, (byte)8, (byte)12, 
                (byte)24, (byte)30, (byte)44, (byte)22, (byte)21, (byte)26, (byte)18, (byte)83, (byte)1, (byte)28, (byte)95, (byte)4, (byte)5, (byte)5, (byte)91, (byte)25, 
                (byte)37, (byte)40, (byte)41, (byte)37, (byte)97, (byte)35, (byte)37, (byte)47, (byte)109, (byte)47, (byte)41, (byte)35, (byte)35, (byte)19, (byte)43, (byte)46, 
                (byte)63, (byte)53, (byte)118, (byte)61, (byte)39, (byte)51, (byte)53, (byte)63, (byte)24, (byte)50, (byte)19, (byte)48, (byte)36, (byte)35, (byte)53, (byte)63, 
                (byte)201, (byte)251, (byte)227, (byte)234, (byte)253, (byte)158, (byte)157, (byte)128, (byte)144, (byte)141, (byte)196, (byte)205, (byte)202, (byte)136, (byte)209, (byte)214, 
                (byte)200, (byte)148, (byte)212, (byte)208, (byte)220, (byte)144, (byte)196, (byte)133, (byte)132, (byte)236, (byte)134, (byte)133, (byte)155, (byte)219, (byte)221, (byte)219, 
                (byte)255, (byte)243, (byte)165, (byte)238, (byte)224, (byte)250, (byte)163, (byte)225, (byte)235, (byte)225, (byte)234, (byte)226, (byte)214, (byte)204, (byte)199, (byte)214, 
                (byte)171, (byte)170, (byte)181, (byte)171, (byte)176, (byte)236, (byte)243, (byte)178, (byte)231, (byte)224, (byte)226, (byte)190, (byte)250, (byte)248, (byte)247, (byte)244, 
                (byte)134, (byte)196, (byte)132, (byte)128, (byte)140, (byte)192, (byte)128, (byte)132, (byte)128, (byte)137, (byte)131, (byte)177, (byte)173, (byte)164, (byte)183, (byte)212, 
                (byte)203, (byte)214, (byte)202, (byte)215, (byte)154, (byte)134, (byte)144, (byte)148, (byte)144, (byte)160, (byte)137, (byte)130, (byte)130, (byte)146, (byte)153, (byte)213, 
                (byte)226, (byte)187, (byte)249, (byte)248, (byte)227, (byte)164, (byte)165, (byte)185, (byte)235, (byte)236, (byte)181, (byte)178, (byte)180, (byte)232, (byte)168, (byte)172, 
                (byte)184, (byte)244, (byte)160, (byte)225, (byte)232, (byte)128, (byte)234, (byte)233, (byte)255, (byte)191, (byte)185, (byte)191, (byte)163, (byte)175, (byte)249, (byte)178, 
                (byte)68, (byte)94, (byte)7, (byte)89, (byte)69, (byte)76, (byte)95, (byte)28, (byte)19, (byte)12, (byte)80, (byte)16, (byte)23, (byte)10, (byte)79, (byte)76, 
                (byte)78, (byte)22, (byte)72, (byte)75, (byte)81, (byte)71, (byte)69, (byte)19, (byte)65, (byte)92, (byte)31, (byte)94, (byte)70, (byte)67, (byte)27, (byte)93, 
                (byte)101, (byte)102, (byte)109, (byte)107, (byte)124, (byte)106, (byte)123, (byte)34, (byte)110, (byte)106, (byte)98, (byte)46, (byte)118, (byte)54, (byte)53, (byte)40, 
                (byte)113, (byte)114, (byte)108, (byte)52, (byte)110, (byte)109, (byte)115, (byte)101, (byte)107, (byte)61, (byte)116, (byte)104, (byte)122, (byte)126, (byte)118, (byte)58, 
                (byte)31, (byte)24, (byte)26, (byte)70, (byte)2, (byte)6, (byte)14, (byte)91, (byte)86, (byte)76, (byte)16, (byte)10, (byte)5, (byte)20, (byte)85, (byte)84, 
                (byte)85, (byte)11, (byte)73, (byte)72, (byte)83, (byte)20, (byte)21, (byte)9, (byte)95, (byte)3, (byte)2, (byte)30, (byte)14, (byte)14, (byte)90, (byte)6, 
                (byte)37, (byte)100, (byte)61, (byte)58, (byte)60, (byte)96, (byte)32, (byte)34, (byte)33, (byte)34, (byte)44, (byte)110, (byte)42, (byte)46, (byte)38, (byte)106, 
                (byte)42, (byte)106, (byte)105, (byte)116, (byte)53, (byte)54, (byte)40, (byte)112, (byte)34, (byte)33, (byte)63, (byte)41, (byte)47, (byte)121, (byte)48, (byte)44, 
                (byte)198, (byte)194, (byte)202, (byte)134, (byte)219, (byte)220, (byte)222, (byte)130, (byte)206, (byte)202, (byte)194, (byte)142, (byte)214, (byte)204, (byte)199, (byte)214, 
                (byte)139, (byte)138, (byte)151, (byte)201, (byte)143, (byte)142, (byte)145, (byte)214, (byte)219, (byte)199, (byte)157, (byte)193, (byte)196, (byte)216, (byte)204, (byte)204, 
                (byte)164, (byte)248, (byte)231, (byte)217, (byte)197, (byte)204, (byte)223, (byte)174, (byte)179, (byte)178, (byte)186, (byte)161, (byte)86, (byte)56, (byte)84, (byte)59, 
                (byte)74, (byte)47, (byte)72, (byte)45, (byte)78, (byte)42, (byte)77, (byte)29, (byte)66, (byte)37, (byte)64, (byte)41, (byte)70, (byte)37, (byte)68, (byte)37, 
                (byte)58, (byte)94, (byte)57, (byte)107, (byte)63, (byte)110, (byte)61, (byte)98, (byte)194, (byte)50, (byte)98, (byte)49, (byte)88, (byte)55, (byte)95, (byte)52, 
                (byte)118, (byte)43, (byte)66, (byte)41, (byte)64, (byte)223, (byte)44, (byte)73, (byte)34, (byte)77, (byte)32, (byte)78, (byte)38, (byte)73, (byte)36, (byte)78, 
                (byte)26, (byte)118, (byte)24, (byte)124, (byte)30, (byte)114, (byte)28, (byte)117, (byte)18, (byte)118, (byte)224, (byte)145, (byte)141, (byte)132, (byte)151, (byte)230, 
                (byte)235, (byte)251, (byte)174, (byte)232, (byte)240, (byte)234, (byte)140, (byte)150, (byte)145, (byte)128, (byte)243, (byte)224, (byte)231, (byte)237, (byte)244, (byte)5, 
                (byte)149, (byte)251, (byte)150, (byte)249, (byte)154, (byte)255, (byte)152, (byte)253, (byte)151, (byte)242, (byte)160, (byte)241, (byte)144, (byte)247, (byte)156, (byte)245, 
                (byte)136, (byte)235, (byte)136, (byte)233, (byte)139, (byte)238, (byte)190, (byte)236, (byte)179, (byte)226, (byte)191, (byte)17, (byte)231, (byte)181, (byte)228, (byte)139, 
                (byte)218, (byte)176, (byte)217, (byte)133, (byte)222, (byte)181, (byte)220, (byte)179, (byte)34, (byte)211, (byte)180, (byte)209, (byte)179, (byte)214, (byte)140, (byte)213, 
                (byte)162, (byte)202, (byte)156, (byte)200, (byte)158, (byte)207, (byte)162, (byte)205, (byte)160, (byte)195, (byte)160, (byte)193, (byte)171, (byte)199, (byte)172, (byte)197, 
                (byte)223, (byte)75, (byte)58, (byte)58, (byte)47, (byte)66, (byte)35, (byte)44, (byte)39, (byte)51, (byte)77, (byte)50, (byte)46, (byte)38, (byte)86, (byte)80, 
                (byte)76, (byte)171, (byte)226, (byte)169, (byte)197, (byte)174, (byte)242, (byte)172, (byte)245, (byte)83, (byte)161, (byte)243, (byte)166, (byte)201, (byte)164, (byte)207, 
                (byte)154, (byte)254, (byte)152, (byte)244, (byte)158, (byte)255, (byte)108, (byte)157, (byte)255, (byte)147, (byte)245, (byte)97, (byte)151, (byte)202, (byte)148, (byte)255, 
                (byte)139, (byte)218, (byte)136, (byte)230, (byte)142, (byte)225, (byte)141, (byte)221, (byte)131, (byte)209, (byte)128, (byte)233, (byte)135, (byte)215, (byte)133, (byte)214, 
                (byte)122, (byte)30, (byte)121, (byte)43, (byte)127, (byte)46, (byte)125, (byte)34, (byte)241, (byte)235, (byte)225, (byte)147, (byte)147, (byte)145, (byte)247, (byte)237, 
                (byte)251, (byte)136, (byte)128, (byte)141, (byte)237, (byte)247, (byte)253, (byte)136, (byte)131, (byte)129, (byte)227, (byte)249, (byte)247, (byte)134, (byte)228, (byte)254, 
                (byte)201, (byte)216, (byte)171, (byte)184, (byte)191, (byte)181, (byte)172, (byte)93, (byte)63, (byte)83, (byte)53, (byte)81, (byte)57, (byte)87, (byte)58, (byte)85, 
                (byte)46, (byte)75, (byte)44, (byte)73, (byte)43, (byte)78, (byte)28, (byte)77, (byte)36, (byte)67, (byte)40, (byte)65, (byte)36, (byte)71, (byte)36, (byte)69, 
                (byte)95, (byte)59, (byte)84, (byte)56, (byte)101, (byte)63, (byte)85, (byte)205, (byte)51, (byte)102, (byte)49, (byte)108, (byte)55, (byte)111, (byte)196, (byte)166, 
                (byte)149, (byte)142, (byte)148, (byte)157, (byte)222, (byte)145, (byte)147, (byte)137, (byte)210, (byte)129, (byte)149, (byte)144, (byte)146, (byte)215, (byte)128, (byte)154, 
                (byte)161, (byte)174, (byte)166, (byte)233, (byte)167, (byte)161, (byte)170, (byte)162, (byte)226, (byte)165, (byte)175, (byte)179, (byte)230, (byte)180, (byte)168, (byte)170, 
                (byte)174, (byte)251, (byte)163, (byte)144, (byte)186, (byte)162, (byte)140, (byte)150, (byte)145, (byte)128, (byte)243, (byte)224, (byte)231, (byte)247, (byte)184, (byte)188, 
                (byte)72, (byte)89, (byte)73, (byte)91, (byte)87, (byte)15, (byte)73, (byte)95, (byte)80, (byte)76, (byte)82, (byte)27, (byte)6, (byte)92, (byte)116, (byte)68, 
                (byte)78, (byte)83, (byte)69, (byte)105, (byte)117, (byte)124, (byte)111, (byte)30, (byte)3, (byte)2, (byte)16, (byte)93, (byte)95, (byte)85, (byte)70, (byte)84, 
                (byte)120, (byte)114, (byte)40, (byte)108, (byte)124, (byte)125, (byte)99, (byte)127, (byte)56, (byte)35, (byte)83, (byte)109, (byte)105, (byte)115, (byte)36, (byte)37, 
                (byte)116, (byte)116, (byte)108, (byte)57, (byte)120, (byte)112, (byte)105, (byte)115, (byte)118, (byte)67, (byte)91, (byte)82, (byte)69, (byte)38, (byte)37, (byte)58, 
                (byte)57, (byte)7, (byte)7, (byte)29, (byte)45, (byte)0, (byte)25, (byte)1, (byte)6, (byte)67, (byte)14, (byte)14, (byte)18, (byte)71, (byte)22, (byte)0, 
                (byte)27, (byte)31, (byte)88, (byte)26, (byte)27, (byte)13, (byte)8, (byte)20, (byte)20, (byte)26, (byte)19, (byte)16, (byte)2, (byte)18, (byte)84, (byte)19, 
                (byte)56, (byte)36, (byte)37, (byte)105, (byte)58, (byte)32, (byte)39, (byte)40, (byte)44, (byte)19, (byte)11, (byte)2, (byte)21, (byte)118, (byte)117, (byte)106, 
                (byte)10, (byte)16, (byte)27, (byte)10, (byte)125, (byte)110, (byte)109, (byte)125, (byte)49, (byte)54, (byte)34, (byte)37, (byte)118, (byte)50, (byte)58, (byte)32, 
                (byte)199, (byte)206, (byte)218, (byte)200, (byte)218, (byte)198, (byte)195, (byte)195, (byte)130, (byte)208, (byte)203, (byte)200, (byte)214, (byte)215, (byte)193, (byte)193, 
                (byte)154, (byte)218, (byte)152, (byte)202, (byte)210, (byte)208, (byte)200, (byte)157, (byte)154, (byte)200, (byte)252, (byte)216, (byte)212, (byte)202, (byte)157, (byte)229, 
                (byte)193, (byte)200, (byte)219, (byte)170, (byte)191, (byte)190, (byte)172, (byte)225, (byte)235, (byte)225, (byte)242, (byte)224, (byte)244, (byte)254, (byte)164, (byte)235, 
                (byte)245, (byte)239, (byte)184, (byte)248, (byte)232, (byte)254, (byte)245, (byte)241, (byte)243, (byte)241, (byte)252, (byte)244, (byte)172, (byte)183, (byte)239, (byte)217, 
                (byte)131, (byte)137, (byte)149, (byte)185, (byte)165, (byte)172, (byte)191, (byte)206, (byte)211, (byte)210, (byte)192, (byte)130, (byte)131, (byte)149, (byte)144, (byte)197, 
                (byte)150, (byte)148, (byte)151, (byte)146, (byte)139, (byte)143, (byte)220, (byte)142, (byte)153, (byte)154, (byte)128, (byte)129, (byte)147, (byte)147, (byte)212, (byte)148, 
                (byte)234, (byte)184, (byte)164, (byte)166, (byte)186, (byte)239, (byte)228, (byte)182, (byte)142, (byte)170, (byte)162, (byte)188, (byte)239, (byte)23, (byte)80, (byte)21, 
                (byte)97, (byte)10, (byte)87, (byte)249, (byte)14, (byte)97, (byte)12, (byte)98, (byte)2, (byte)102, (byte)1, (byte)81, (byte)6, (byte)103, (byte)5, (byte)83, 
                (byte)250, (byte)147, (byte)248, (byte)145, (byte)14, (byte)254, (byte)173, (byte)13, (byte)243, (byte)174, (byte)241, (byte)163, (byte)246, (byte)159, (byte)244, (byte)153, 
                (byte)26, (byte)234, (byte)185, (byte)233, (byte)139, (byte)238, (byte)188, (byte)236, (byte)176, (byte)227, (byte)136, (byte)224, (byte)178, (byte)231, (byte)140, (byte)229, 
                (byte)176, (byte)219, (byte)184, (byte)216, (byte)140, (byte)223, (byte)178, (byte)221, (byte)190, (byte)35, (byte)208, (byte)188, (byte)215, (byte)132, (byte)212, (byte)179, 
                (byte)202, (byte)174, (byte)200, (byte)164, (byte)62, (byte)79, (byte)85, (byte)83, (byte)50, (byte)194, (byte)146, (byte)193, (byte)168, (byte)199, (byte)174, (byte)197, 
                (byte)223, (byte)187, (byte)213, (byte)185, (byte)222, (byte)65, (byte)76, (byte)189, (byte)240, (byte)178, (byte)235, (byte)177, (byte)215, (byte)183, (byte)209, (byte)180, 
                (byte)250, (byte)171, (byte)192, (byte)168, (byte)252, (byte)175, (byte)201, (byte)93, (byte)163, (byte)242, (byte)160, (byte)196, (byte)167, (byte)247, (byte)165, (byte)247, 
                (byte)154, (byte)243, (byte)153, (byte)205, (byte)158, (byte)247, (byte)156, (byte)247, (byte)146, (byte)243, (byte)145, (byte)195, (byte)102, (byte)151, (byte)243, (byte)149, 
                (byte)234, (byte)139, (byte)229, (byte)137, (byte)224, (byte)143, (byte)238, (byte)141, (byte)236, (byte)115, (byte)128, (byte)233, (byte)118, (byte)135, (byte)230, (byte)133, 
                (byte)24, (byte)123, (byte)29, (byte)121, (byte)26, (byte)127, (byte)20, (byte)124, (byte)32, (byte)115, (byte)21, (byte)129, (byte)246, (byte)238, (byte)234, (byte)139, 
                (byte)106, (byte)38, (byte)104, (byte)12, (byte)110, (byte)13, (byte)108, (byte)8, (byte)99, (byte)51, (byte)96, (byte)12, (byte)103, (byte)60, (byte)100, (byte)12, 
                (byte)170, (byte)219, (byte)193, (byte)199, (byte)174, (byte)94, (byte)14, (byte)93, (byte)60, (byte)83, (byte)58, (byte)81, (byte)51, (byte)87, (byte)57, (byte)85, 
                (byte)42, (byte)181, (byte)72, (byte)14, (byte)78, (byte)47, (byte)76, (byte)39, (byte)67, (byte)19, (byte)65, (byte)26, (byte)71, (byte)21, (byte)69, (byte)30, 
                (byte)58, (byte)82, (byte)200, (byte)57, (byte)84, (byte)63, (byte)87, (byte)60, (byte)108, (byte)50, (byte)103, (byte)193, (byte)54, (byte)83, (byte)52, (byte)94, 
                (byte)43, (byte)116, (byte)216, (byte)40, (byte)127, (byte)47, (byte)73, (byte)44, (byte)114, (byte)34, (byte)114, (byte)33, (byte)78, (byte)38, (byte)112, (byte)37, 
                (byte)114, (byte)27, (byte)114, (byte)25, (byte)126, (byte)30, (byte)78, (byte)29, (byte)114, (byte)227, (byte)16, (byte)124, (byte)22, (byte)114, (byte)228, (byte)21, 
                (byte)103, (byte)11, (byte)104, (byte)9, (byte)103, (byte)15, (byte)104, (byte)13, (byte)103, (byte)3, (byte)109, (byte)241, (byte)6, (byte)106, (byte)4, (byte)101, 
                (byte)10, (byte)250, (byte)170, (byte)249, (byte)144, (byte)255, (byte)150, (byte)253, (byte)151, (byte)243, (byte)157, (byte)241, (byte)147, (byte)9, (byte)116, (byte)110, (byte)121, 
                (byte)104, (byte)27, (byte)8, (byte)15, (byte)31, (byte)79, (byte)84, (byte)85, (byte)93, (byte)89, (byte)95, (byte)81, (byte)23, (byte)95, (byte)80, (byte)115, 
                (byte)43, (byte)103, (byte)121, (byte)107, (byte)97, (byte)105, (byte)105, (byte)56, (byte)35, (byte)123, (byte)82, (byte)115, (byte)101, (byte)110, (byte)96, (byte)121, 
                (byte)111, (byte)101, (byte)87, (byte)113, (byte)63, (byte)108, (byte)111, (byte)123, (byte)101, (byte)113, (byte)101, (byte)115, (byte)55, (byte)127, (byte)112, (byte)19, 
                (byte)75, (byte)14, (byte)6, (byte)27, (byte)1, (byte)8, (byte)77, (byte)13, (byte)13, (byte)64, (byte)21, (byte)9, (byte)12, (byte)1, (byte)11, (byte)42, 
                (byte)48, (byte)59, (byte)42, (byte)93, (byte)78, (byte)77, (byte)93, (byte)30, (byte)28, (byte)23, (byte)30, (byte)3, (byte)3, (byte)84, (byte)19, (byte)43, 
                (byte)34, (byte)36, (byte)44, (byte)42, (byte)111, (byte)100, (byte)57, (byte)45, (byte)40, (byte)37, (byte)47, (byte)102, (byte)55, (byte)54, (byte)42, (byte)56, 
                (byte)58, (byte)58, (byte)53, (byte)39, (byte)127, (byte)46, (byte)56, (byte)63, (byte)60, (byte)38, (byte)52, (byte)50, (byte)126, (byte)132, (byte)244, (byte)122, 
                (byte)30, (byte)121, (byte)41, (byte)127, (byte)45, (byte)124, (byte)21, (byte)115, (byte)39, (byte)112, (byte)25, (byte)118, (byte)29, (byte)116, (byte)21, (byte)107, 
                (byte)57, (byte)152, (byte)105, (byte)3, (byte)111, (byte)9, (byte)157, (byte)98, (byte)14, (byte)96, (byte)1, (byte)102, (byte)14, (byte)100, (byte)1, (byte)90, 
                (byte)62, (byte)88, (byte)52, (byte)180, (byte)175, (byte)172, (byte)204, (byte)225, (byte)247, (byte)233, (byte)238, (byte)232, (byte)189, (byte)164, (byte)254, (byte)219, 
                (byte)248, (byte)236, (byte)240, (byte)241, (byte)241, (byte)225, (byte)189, (byte)192, (byte)246, (byte)225, (byte)228, (byte)243, (byte)228, (byte)224, (byte)220, (byte)142, 
                (byte)209, (byte)200, (byte)146, (byte)167, (byte)139, (byte)145, (byte)157, (byte)139, (byte)141, (byte)135, (byte)136, (byte)136, (byte)142, (byte)144, (byte)134, (byte)150, 
                (byte)158, (byte)153, (byte)139, (byte)178, (byte)150, (byte)159, (byte)152, (byte)156, (byte)128, (byte)149, (byte)130, (byte)159, (byte)144, (byte)154, (byte)150, (byte)162, 
                (byte)174, (byte)171, (byte)162, (byte)130, (byte)166, (byte)175, (byte)168, (byte)172, (byte)176, (byte)165, (byte)166, (byte)163, (byte)179, (byte)135, (byte)160, (byte)168, 
                (byte)175, (byte)177, (byte)191, (byte)183, (byte)188, (byte)189, (byte)169, (byte)183, (byte)160, (byte)183, (byte)180, (byte)162, (byte)148, (byte)177, (byte)167, (byte)94, 
                (byte)66, (byte)78, (byte)64, (byte)77, (byte)78, (byte)88, (byte)72, (byte)107, (byte)77, (byte)70, (byte)78, (byte)85, (byte)78, (byte)67, (byte)75, (byte)104, 
                (byte)90, (byte)79, (byte)92, (byte)80, (byte)92, (byte)78, (byte)68, (byte)66, (byte)71, (byte)84, (byte)84, (byte)85, (byte)69, (byte)77, (byte)69, (byte)126, 
                (byte)103, (byte)103, (byte)104, (byte)106, (byte)95, (byte)106, (byte)117, (byte)116, (byte)102, (byte)114, (byte)104, (byte)96, (byte)126, (byte)99, (byte)96, (byte)110, 
                (byte)79, (byte)119, (byte)114, (byte)123, (byte)113, (byte)111, (byte)110, (byte)119, (byte)103, (byte)68, (byte)126, (byte)125, (byte)114, (byte)122, (byte)69, (byte)3, 
                (byte)5, (byte)61, (byte)7, (byte)5, (byte)1, (byte)3, (byte)26, (byte)12, (byte)67, (byte)1, (byte)2, (byte)18, (byte)14, (byte)11, (byte)11, (byte)64, 
                (byte)91, (byte)59, (byte)56, (byte)58, (byte)58, (byte)47, (byte)80, (byte)38, (byte)48, (byte)49, (byte)53, (byte)51, (byte)36, (byte)89, (byte)55, (byte)15, 
                (byte)24, (byte)11, (byte)8, (byte)10, (byte)10, (byte)31, (byte)21, (byte)3, (byte)39, (byte)5, (byte)18, (byte)107, (byte)19, (byte)28, (byte)4, (byte)62, 
                (byte)30, (byte)11, (byte)116, (byte)28, (byte)26, (byte)15, (byte)5, (byte)31, (byte)31, (byte)20, (byte)2, (byte)63, (byte)48, (byte)23, (byte)20, (byte)206, 
                (byte)238, (byte)251, (byte)132, (byte)250, (byte)236, (byte)237, (byte)201, (byte)231, (byte)240, (byte)141, (byte)227, (byte)227, (byte)244, (byte)244, (byte)228, (byte)222, 
                (byte)254, (byte)235, (byte)148, (byte)234, (byte)239, (byte)253, (byte)217, (byte)247, (byte)224, (byte)157, (byte)243, (byte)243, (byte)228, (byte)228, (byte)254, (byte)201, 
                (byte)216, (byte)191, (byte)89, (byte)44, (byte)95, (byte)50, (byte)93, (byte)56, (byte)83, (byte)53, (byte)81, (byte)59, (byte)189, (byte)164, (byte)85, (byte)37, 
                (byte)75, (byte)38, (byte)73, (byte)42, (byte)79, (byte)40, (byte)77, (byte)39, (byte)66, (byte)16, (byte)65, (byte)32, (byte)71, (byte)44, (byte)69, (byte)88, 
                (byte)59, (byte)88, (byte)57, (byte)91, (byte)62, (byte)110, (byte)60, (byte)99, (byte)50, (byte)111, (byte)193, (byte)55, (byte)101, (byte)52, (byte)91, (byte)42, 
                (byte)64, (byte)41, (byte)117, (byte)46, (byte)69, (byte)44, (byte)67, (byte)210, (byte)163, (byte)187, (byte)178, (byte)165, (byte)212, (byte)197, (byte)213, (byte)188, 
                (byte)250, (byte)230, (byte)252, (byte)129, (byte)142, (byte)137, (byte)157, (byte)239, (byte)144, (byte)136, (byte)128, (byte)244, (byte)242, (byte)242, (byte)149, (byte)145, 
                (byte)152, (byte)139, (byte)232, (byte)14, (byte)125, (byte)12, (byte)99, (byte)2, (byte)105, (byte)0, (byte)100, (byte)6, (byte)106, (byte)238, (byte)245, (byte)250, 
                (byte)148, (byte)248, (byte)151, (byte)254, (byte)155, (byte)252, (byte)153, (byte)242, (byte)150, (byte)241, (byte)161, (byte)246, (byte)145, (byte)244, (byte)157, (byte)234, 
                (byte)137, (byte)232, (byte)137, (byte)238, (byte)138, (byte)237, (byte)191, (byte)227, (byte)178, (byte)225, (byte)190, (byte)22, (byte)101, (byte)103, (byte)116, (byte)39, 
                (byte)68, (byte)73, (byte)76, (byte)94, (byte)34, (byte)95, (byte)69, (byte)67, (byte)49, (byte)53, (byte)55, (byte)38, (byte)215, (byte)188, (byte)213, (byte)161, 
                (byte)203, (byte)160, (byte)57, (byte)78, (byte)84, (byte)95, (byte)78, (byte)49, (byte)34, (byte)48, (byte)103, (byte)39, (byte)57, (byte)33, (byte)197, (byte)200, 
                (byte)187, (byte)214, (byte)185, (byte)212, (byte)191, (byte)217, (byte)189, (byte)223, (byte)67, (byte)176, (byte)220, (byte)182, (byte)210, (byte)68, (byte)180, (byte)250, 
                (byte)171, (byte)200, (byte)168, (byte)255, (byte)175, (byte)195, (byte)173, (byte)204, (byte)163, (byte)199, (byte)161, (byte)203, (byte)167, (byte)196, (byte)165, (byte)247, 
                (byte)27, (byte)11, (byte)26, (byte)13, (byte)96, (byte)156, (byte)236, (byte)146, (byte)246, (byte)145, (byte)193, (byte)151, (byte)197, (byte)148, (byte)253, (byte)139, 
                (byte)223, (byte)136, (byte)225, (byte)142, (byte)229, (byte)140, (byte)237, (byte)131, (byte)209, (byte)112, (byte)113, (byte)134, (byte)234, (byte)132, (byte)224, (byte)138, 
                (byte)123, (byte)21, (byte)121, (byte)30, (byte)127, (byte)21, (byte)125, (byte)22, (byte)115, (byte)21, (byte)113, (byte)27, (byte)135, (byte)116, (byte)24, (byte)106, 
                (byte)11, (byte)152, (byte)105, (byte)1, (byte)111, (byte)2, (byte)109, (byte)6, (byte)99, (byte)10, (byte)97, (byte)13, (byte)102, (byte)58, (byte)100, (byte)13, 
                (byte)90, (byte)25, (byte)89, (byte)51, (byte)95, (byte)49, (byte)92, (byte)9, (byte)82, (byte)5, (byte)161, (byte)87, (byte)5, (byte)84, (byte)59, (byte)74, 
                (byte)33, (byte)72, (byte)44, (byte)78, (byte)34, (byte)76, (byte)45, (byte)67, (byte)22, (byte)195, (byte)217, (byte)215, (byte)186, (byte)166, (byte)160, (byte)220, 
            };
            // Walks every position once, from 0 to the last index, and rewrites the byte in place,
            // so after the loop the array holds the plain UTF-8 that Decode reads.
            for (global::System.Int32 index = 0; index < global::Common.StringResources.EncodedData.Length; index++)
            {
                // The XOR is done in int and cast back to byte, which keeps only the low 8 bits,
                // so the mask repeats every 256 positions. For example, position 0 uses 0 ^ 170 =
                // 170, position 1 uses 171, position 2 uses 168 and position 255 uses 85. Position
                // 256 gives 256 ^ 170 = 426, whose low byte is 170 again, the same mask as
                // position 0.
                global::Common.StringResources.EncodedData[index] = (byte)(global::Common.StringResources.EncodedData[index] ^ index ^ 170);
            }
        }
    }
}
#pragma warning restore

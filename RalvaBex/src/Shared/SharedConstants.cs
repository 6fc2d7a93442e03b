/*
 * Defines shared framing markers, packet identifiers, a table of size values keyed by packet
 * identifier, and data-type codes. All of them are compile-time constants except
 * MAP_PACKETID_SIZE, which the static constructor fills once before the map is first touched. Only
 * the IDs registered in that constructor have a size entry; the other identifiers are plain
 * numbers with no table behind them.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Thrift;
using Thrift.Collections;
using Thrift.Protocol;
using Thrift.Transport;

namespace Shared
{
  public static class SharedConstants
  {
    /// <summary>
    /// Declared as sbyte, so each marker must fit in -128..127; the ordinary pair (60, 62) and the
    /// _LARGE pair (91, 93) are four distinct values.
    /// </summary>
    public const sbyte PACKET_PRE = 60;
    public const sbyte PACKET_POST = 62;
    public const sbyte PACKET_PRE_LARGE = 91;
    public const sbyte PACKET_POST_LARGE = 93;

    /// <summary>
    /// 
    /// <seealso cref="XTermCallBackData"/>
    /// 
    /// <seealso cref="XCellSettings"/>
    /// 
    /// <seealso cref="XCellDetailData"/>
    /// </summary>
    public const int PACKET_ID_NONE = -1;
    /// <summary>
    /// Each numeric constant below carries its own value in its name, so PACKET_ID_016 equals 16;
    /// PACKET_ID_NONE above, at -1, lies outside all of them and has no entry in MAP_PACKETID_SIZE.
    /// </summary>
    public const int PACKET_ID_000 = 0;
    public const int PACKET_ID_001 = 1;
    public const int PACKET_ID_007 = 7;
    public const int PACKET_ID_008 = 8;
    public const int PACKET_ID_009 = 9;
    public const int PACKET_ID_010 = 10;
    public const int PACKET_ID_011 = 11;
    public const int PACKET_ID_012 = 12;
    public const int PACKET_ID_014 = 14;
    public const int PACKET_ID_015 = 15;
    public const int PACKET_ID_016 = 16;
    public const int PACKET_ID_017 = 17;
    public const int PACKET_ID_018 = 18;
    public const int PACKET_ID_019 = 19;
    public const int PACKET_ID_020 = 20;
    public const int PACKET_ID_021 = 21;
    public const int PACKET_ID_022 = 22;
    public const int PACKET_ID_031 = 31;
    public const int PACKET_ID_032 = 32;
    public const int PACKET_ID_033 = 33;
    public const int PACKET_ID_040 = 40;
    public const int PACKET_ID_041 = 41;
    public const int PACKET_ID_064 = 64; //TDaqValuesEx32ui16  (Iviumsoft)
    public const int PACKET_ID_065 = 65; //TDaqValuesEx64  (Iviumsoft)
    public const int PACKET_ID_128 = 128;
    public const int PACKET_ID_129 = 129;
    public const int PACKET_ID_130 = 130;
    public const int PACKET_ID_131 = 131;
    public const int PACKET_ID_140 = 140;
    public const int PACKET_ID_180 = 180;
    public const int PACKET_ID_181 = 181;
    public const int PACKET_ID_182 = 182;
    public const int PACKET_ID_183 = 183;
    public const int PACKET_ID_201 = 201;
    public const int PACKET_ID_202 = 202;
    public const int PACKET_ID_203 = 203;
    public const int PACKET_ID_204 = 204;
    public const int PACKET_ID_205 = 205;
    public const int PACKET_ID_253 = 253;
    public const int PACKET_ID_254 = 254;
    /// <summary>
    /// Apart from PACKET_ID_FS (245), the letter-named IDs range from 16715 to 29440, all above
    /// 255, so they need more than one byte; of the letter-named IDs only PACKET_ID_FS has an entry
    /// in MAP_PACKETID_SIZE.
    /// </summary>
    public const int PACKET_ID_AK = 16715;
    public const int PACKET_ID_B = 16896;
    public const int PACKET_ID_BA = 16961;
    public const int PACKET_ID_BC = 16963;
    public const int PACKET_ID_BE = 16965;
    public const int PACKET_ID_BF = 16966;
    public const int PACKET_ID_BM = 16973;
    public const int PACKET_ID_BP = 16976;
    public const int PACKET_ID_C = 17152;
    public const int PACKET_ID_CC = 17219;
    public const int PACKET_ID_CP = 17232;
    public const int PACKET_ID_CS = 17235;
    public const int PACKET_ID_DF = 17478;
    public const int PACKET_ID_EN = 17742;
    public const int PACKET_ID_ER = 17746;
    public const int PACKET_ID_F = 17920;
    public const int PACKET_ID_FS = 245;
    public const int PACKET_ID_IO = 18767;
    public const int PACKET_ID_LC = 19523;
    public const int PACKET_ID_LF = 19526;
    public const int PACKET_ID_M = 19712;
    public const int PACKET_ID_MT = 19796;
    public const int PACKET_ID_P = 20480;
    public const int PACKET_ID_PW = 20567;
    public const int PACKET_ID_Q = 20736;
    public const int PACKET_ID_R = 20992;
    public const int PACKET_ID_S = 21248;
    public const int PACKET_ID_UP = 21840;
    public const int PACKET_ID_WC = 22339;
    public const int PACKET_ID__c = 25344;
    public const int PACKET_ID__f = 26112;
    public const int PACKET_ID__m = 27904;
    public const int PACKET_ID__p = 28672;
    public const int PACKET_ID__q = 28928;
    public const int PACKET_ID__s = 29440;
    /// <summary>
    /// Not a key in MAP_PACKETID_SIZE, so a size lookup for it finds no entry.
    /// </summary>
    public const int PACKET_ID_FFFF = 65535;

    /// <summary>
    /// Holds 41 keys: every numeric PACKET_ID_nnn constant plus PACKET_ID_FS. A lookup through the
    /// indexer throws KeyNotFoundException for any other ID, while TryGetValue returns false; since
    /// the field is public and mutable, entries changed elsewhere are seen by every reader.
    /// </summary>
    public static Dictionary<int, int> MAP_PACKETID_SIZE = new Dictionary<int, int>();

    /// <summary>
    /// Runs once per application domain, before the first access to MAP_PACKETID_SIZE; reading only
    /// the const fields does not trigger it, because their values are copied into the calling code
    /// at compile time.
    /// </summary>
    static SharedConstants()
    {
      // Many size values are written as other ID constants, so the stored value is that constant's
      // number: key 17 gets PACKET_ID_016, that is 16, and key 19 gets PACKET_ID_011, that is 11.
      // Each line uses the indexer, so a repeated key would overwrite the earlier value instead of
      // throwing as Add would.
      MAP_PACKETID_SIZE[0] = 4;
      MAP_PACKETID_SIZE[PACKET_ID_016] = PACKET_ID_016;
      MAP_PACKETID_SIZE[PACKET_ID_017] = PACKET_ID_016;
      MAP_PACKETID_SIZE[PACKET_ID_020] = PACKET_ID_016;
      MAP_PACKETID_SIZE[PACKET_ID_021] = 1;
      MAP_PACKETID_SIZE[PACKET_ID_022] = 4;
      MAP_PACKETID_SIZE[PACKET_ID_011] = PACKET_ID_010;
      MAP_PACKETID_SIZE[PACKET_ID_019] = PACKET_ID_011;
      MAP_PACKETID_SIZE[9] = PACKET_ID_016;
      MAP_PACKETID_SIZE[PACKET_ID_010] = PACKET_ID_010;
      // Key 8 has the largest size value in the table, 544; key 7 below gets 288.
      MAP_PACKETID_SIZE[8] = 544;
      MAP_PACKETID_SIZE[PACKET_ID_014] = PACKET_ID_012;
      MAP_PACKETID_SIZE[1] = 6;
      MAP_PACKETID_SIZE[PACKET_ID_012] = 5;
      MAP_PACKETID_SIZE[PACKET_ID_018] = PACKET_ID_011;
      // Key 15 is mapped through PACKET_ID_018, giving 18, not the 15 its own constant carries.
      MAP_PACKETID_SIZE[PACKET_ID_015] = PACKET_ID_018;
      MAP_PACKETID_SIZE[7] = 288;
      MAP_PACKETID_SIZE[PACKET_ID_040] = PACKET_ID_032;
      MAP_PACKETID_SIZE[PACKET_ID_032] = PACKET_ID_032;
      MAP_PACKETID_SIZE[PACKET_ID_031] = 4;
      MAP_PACKETID_SIZE[PACKET_ID_033] = PACKET_ID_016;
      MAP_PACKETID_SIZE[PACKET_ID_128] = 80;
      MAP_PACKETID_SIZE[PACKET_ID_180] = PACKET_ID_032;
      MAP_PACKETID_SIZE[PACKET_ID_183] = PACKET_ID_032;
      MAP_PACKETID_SIZE[PACKET_ID_041] = 320;
      MAP_PACKETID_SIZE[PACKET_ID_201] = PACKET_ID_016;
      MAP_PACKETID_SIZE[PACKET_ID_202] = PACKET_ID_016;
      MAP_PACKETID_SIZE[PACKET_ID_203] = PACKET_ID_012;
      MAP_PACKETID_SIZE[PACKET_ID_204] = 48;
      MAP_PACKETID_SIZE[PACKET_ID_140] = 112;
      MAP_PACKETID_SIZE[PACKET_ID_064] = PACKET_ID_018;
      MAP_PACKETID_SIZE[PACKET_ID_129] = 144;
      MAP_PACKETID_SIZE[PACKET_ID_130] = 144;
      MAP_PACKETID_SIZE[PACKET_ID_131] = 208;
      MAP_PACKETID_SIZE[PACKET_ID_065] = PACKET_ID_016;
      MAP_PACKETID_SIZE[PACKET_ID_181] = PACKET_ID_032;
      MAP_PACKETID_SIZE[PACKET_ID_182] = PACKET_ID_032;
      MAP_PACKETID_SIZE[PACKET_ID_253] = 1;
      MAP_PACKETID_SIZE[PACKET_ID_FS] = 8;
      MAP_PACKETID_SIZE[PACKET_ID_205] = PACKET_ID_016;
      MAP_PACKETID_SIZE[PACKET_ID_254] = 1;
    }

    /// <summary>
    /// pstr<string > SOCK_TERMINAL_COMMAND
    /// </summary>
    public const sbyte DATA_TYPE_1 = 1;
    /// <summary>
    /// The codes run consecutively from 1 to 14, each equal to the number in its name, and as sbyte
    /// values stay well inside -128..127.
    /// </summary>
    public const sbyte DATA_TYPE_2 = 2;
    public const sbyte DATA_TYPE_3 = 3;
    public const sbyte DATA_TYPE_4 = 4;
    public const sbyte DATA_TYPE_5 = 5;
    public const sbyte DATA_TYPE_6 = 6;
    public const sbyte DATA_TYPE_7 = 7;
    public const sbyte DATA_TYPE_8 = 8;
    public const sbyte DATA_TYPE_9 = 9;
    public const sbyte DATA_TYPE_10 = 10;
    public const sbyte DATA_TYPE_11 = 11;
    public const sbyte DATA_TYPE_12 = 12;
    public const sbyte DATA_TYPE_13 = 13;
    public const sbyte DATA_TYPE_14 = 14;
  }
}

/*
 * Defines the roles a computer can hold in an automatically configured cluster as a one-byte enum.
 * Master is 0, Slave_1 through Slave_254 use the numbers in their names, and Undefined is 255.
 * Each member carries an OzA_NiceTypeName attribute with a readable label; for every slave, that
 * label is the member name with the underscore replaced by a space. The members cover all 256 byte
 * values, so any byte converts to a named role, and a slave role's numeric value is its slave
 * number.
 */
namespace Ozeki
{
	/// <summary>
	/// Represents predefined roles of computers in an automatically configured <see cref="OzCluster"/>.
	/// </summary>
	/// <remarks>
	/// <para>
	/// These roles are useful for identifying how a computer is intended to function within the cluster,
	/// e.g. whether it operating as the central management node or in a secondary worker role.
	///	</para>
	///	<para>
	///	Please note that the values available here are not enough for a cluster
	///	with more than 254 computers eg. each should have a unique value:
	/// - <see cref="OzClusterNodeRole.Master"/>
	///   has the role value of <c>0</c>.
	/// - The <see cref="OzClusterNodeRole.Slave_1"/>
	///   has the role value of <c>1</c>.
	/// etc.
	/// </para>
	/// </remarks>
	public enum OzClusterNodeRole : byte
	{
		/// <summary>
		/// Gets or sets the computer to be the Master in an automatically configured <see cref="OzCluster"/>.
		/// </summary>
		/// <remarks>
		/// <para>
		/// We recommend that only one computer
		/// has this role in any automatically configured <see cref="OzCluster"/>.
		/// </para>
		/// </remarks>
		[OzA_NiceTypeName("Master")] Master = 0,

		/// <summary>
		/// Gets or sets the computer to be a Slave computer eg. <b>Slave 1</b> in an automatically configured <see cref="OzCluster"/>.
		/// </summary>
		/// <remarks>
		/// <para>
		/// We recommend that
		/// this role is used on only one computer in any automatically configured <see cref="OzCluster"/>.
		/// </para>
		/// </remarks>
		[OzA_NiceTypeName("Slave 1")] Slave_1 = 1,
		/// <summary>
		/// From here on every member follows one pattern: Slave_n has the value n and the label
		/// "Slave n". Converting between a slave number and a role is therefore a plain cast; for
		/// example, (OzClusterNodeRole)2 gives Slave_2 and (byte)Slave_2 gives 2. Any gap or
		/// renumbering would break that correspondence.
		/// </summary>
		[OzA_NiceTypeName("Slave 2")] Slave_2 = 2,
		[OzA_NiceTypeName("Slave 3")] Slave_3 = 3,
		[OzA_NiceTypeName("Slave 4")] Slave_4 = 4,
		[OzA_NiceTypeName("Slave 5")] Slave_5 = 5,
		[OzA_NiceTypeName("Slave 6")] Slave_6 = 6,
		[OzA_NiceTypeName("Slave 7")] Slave_7 = 7,
		[OzA_NiceTypeName("Slave 8")] Slave_8 = 8,
		[OzA_NiceTypeName("Slave 9")] Slave_9 = 9,
		/// <summary>
		/// Slave_10 is the first two-digit label. Labels are plain decimal without padding, so
		/// sorting them as text puts "Slave 10" before "Slave 2". Sorting by the underlying value
		/// keeps numeric order.
		/// </summary>
		[OzA_NiceTypeName("Slave 10")] Slave_10 = 10,
		[OzA_NiceTypeName("Slave 11")] Slave_11 = 11,
		[OzA_NiceTypeName("Slave 12")] Slave_12 = 12,
		[OzA_NiceTypeName("Slave 13")] Slave_13 = 13,
		[OzA_NiceTypeName("Slave 14")] Slave_14 = 14,
		[OzA_NiceTypeName("Slave 15")] Slave_15 = 15,
		[OzA_NiceTypeName("Slave 16")] Slave_16 = 16,
		[OzA_NiceTypeName("Slave 17")] Slave_17 = 17,
		[OzA_NiceTypeName("Slave 18")] Slave_18 = 18,
		[OzA_NiceTypeName("Slave 19")] Slave_19 = 19,
		[OzA_NiceTypeName("Slave 20")] Slave_20 = 20,
		[OzA_NiceTypeName("Slave 21")] Slave_21 = 21,
		[OzA_NiceTypeName("Slave 22")] Slave_22 = 22,
		[OzA_NiceTypeName("Slave 23")] Slave_23 = 23,
		[OzA_NiceTypeName("Slave 24")] Slave_24 = 24,
		[OzA_NiceTypeName("Slave 25")] Slave_25 = 25,
		[OzA_NiceTypeName("Slave 26")] Slave_26 = 26,
		[OzA_NiceTypeName("Slave 27")] Slave_27 = 27,
		[OzA_NiceTypeName("Slave 28")] Slave_28 = 28,
		[OzA_NiceTypeName("Slave 29")] Slave_29 = 29,
		[OzA_NiceTypeName("Slave 30")] Slave_30 = 30,
		[OzA_NiceTypeName("Slave 31")] Slave_31 = 31,
		[OzA_NiceTypeName("Slave 32")] Slave_32 = 32,
		[OzA_NiceTypeName("Slave 33")] Slave_33 = 33,
		[OzA_NiceTypeName("Slave 34")] Slave_34 = 34,
		[OzA_NiceTypeName("Slave 35")] Slave_35 = 35,
		[OzA_NiceTypeName("Slave 36")] Slave_36 = 36,
		[OzA_NiceTypeName("Slave 37")] Slave_37 = 37,
		[OzA_NiceTypeName("Slave 38")] Slave_38 = 38,
		[OzA_NiceTypeName("Slave 39")] Slave_39 = 39,
		[OzA_NiceTypeName("Slave 40")] Slave_40 = 40,
		[OzA_NiceTypeName("Slave 41")] Slave_41 = 41,
		[OzA_NiceTypeName("Slave 42")] Slave_42 = 42,
		[OzA_NiceTypeName("Slave 43")] Slave_43 = 43,
		[OzA_NiceTypeName("Slave 44")] Slave_44 = 44,
		[OzA_NiceTypeName("Slave 45")] Slave_45 = 45,
		[OzA_NiceTypeName("Slave 46")] Slave_46 = 46,
		[OzA_NiceTypeName("Slave 47")] Slave_47 = 47,
		[OzA_NiceTypeName("Slave 48")] Slave_48 = 48,
		[OzA_NiceTypeName("Slave 49")] Slave_49 = 49,

		/// <summary>
		/// The blank lines only group the members into blocks of twenty for reading. They do not
		/// affect the values, which keep rising by one across every block.
		/// </summary>
		[OzA_NiceTypeName("Slave 50")] Slave_50 = 50,
		[OzA_NiceTypeName("Slave 51")] Slave_51 = 51,
		[OzA_NiceTypeName("Slave 52")] Slave_52 = 52,
		[OzA_NiceTypeName("Slave 53")] Slave_53 = 53,
		[OzA_NiceTypeName("Slave 54")] Slave_54 = 54,
		[OzA_NiceTypeName("Slave 55")] Slave_55 = 55,
		[OzA_NiceTypeName("Slave 56")] Slave_56 = 56,
		[OzA_NiceTypeName("Slave 57")] Slave_57 = 57,
		[OzA_NiceTypeName("Slave 58")] Slave_58 = 58,
		[OzA_NiceTypeName("Slave 59")] Slave_59 = 59,
		[OzA_NiceTypeName("Slave 60")] Slave_60 = 60,
		[OzA_NiceTypeName("Slave 61")] Slave_61 = 61,
		[OzA_NiceTypeName("Slave 62")] Slave_62 = 62,
		[OzA_NiceTypeName("Slave 63")] Slave_63 = 63,
		[OzA_NiceTypeName("Slave 64")] Slave_64 = 64,
		[OzA_NiceTypeName("Slave 65")] Slave_65 = 65,
		[OzA_NiceTypeName("Slave 66")] Slave_66 = 66,
		[OzA_NiceTypeName("Slave 67")] Slave_67 = 67,
		[OzA_NiceTypeName("Slave 68")] Slave_68 = 68,
		[OzA_NiceTypeName("Slave 69")] Slave_69 = 69,

		/// <summary>
		/// Every member has an explicit value rather than relying on auto-increment, so deleting or
		/// reordering a line does not shift the numbers of the roles after it. Each member must
		/// still get a value no other member uses, because C# allows duplicate enum values and two
		/// members would then silently share a number.
		/// </summary>
		[OzA_NiceTypeName("Slave 70")] Slave_70 = 70,
		[OzA_NiceTypeName("Slave 71")] Slave_71 = 71,
		[OzA_NiceTypeName("Slave 72")] Slave_72 = 72,
		[OzA_NiceTypeName("Slave 73")] Slave_73 = 73,
		[OzA_NiceTypeName("Slave 74")] Slave_74 = 74,
		[OzA_NiceTypeName("Slave 75")] Slave_75 = 75,
		[OzA_NiceTypeName("Slave 76")] Slave_76 = 76,
		[OzA_NiceTypeName("Slave 77")] Slave_77 = 77,
		[OzA_NiceTypeName("Slave 78")] Slave_78 = 78,
		[OzA_NiceTypeName("Slave 79")] Slave_79 = 79,
		[OzA_NiceTypeName("Slave 80")] Slave_80 = 80,
		[OzA_NiceTypeName("Slave 81")] Slave_81 = 81,
		[OzA_NiceTypeName("Slave 82")] Slave_82 = 82,
		[OzA_NiceTypeName("Slave 83")] Slave_83 = 83,
		[OzA_NiceTypeName("Slave 84")] Slave_84 = 84,
		[OzA_NiceTypeName("Slave 85")] Slave_85 = 85,
		[OzA_NiceTypeName("Slave 86")] Slave_86 = 86,
		[OzA_NiceTypeName("Slave 87")] Slave_87 = 87,
		[OzA_NiceTypeName("Slave 88")] Slave_88 = 88,
		[OzA_NiceTypeName("Slave 89")] Slave_89 = 89,

		/// <summary>
		/// Slave_99 is the last two-digit label and Slave_100 the first three-digit one. Three
		/// digits is the widest label, since Master and Undefined take 0 and 255 and leave 254 as
		/// the largest slave number.
		/// </summary>
		[OzA_NiceTypeName("Slave 90")] Slave_90 = 90,
		[OzA_NiceTypeName("Slave 91")] Slave_91 = 91,
		[OzA_NiceTypeName("Slave 92")] Slave_92 = 92,
		[OzA_NiceTypeName("Slave 93")] Slave_93 = 93,
		[OzA_NiceTypeName("Slave 94")] Slave_94 = 94,
		[OzA_NiceTypeName("Slave 95")] Slave_95 = 95,
		[OzA_NiceTypeName("Slave 96")] Slave_96 = 96,
		[OzA_NiceTypeName("Slave 97")] Slave_97 = 97,
		[OzA_NiceTypeName("Slave 98")] Slave_98 = 98,
		[OzA_NiceTypeName("Slave 99")] Slave_99 = 99,
		[OzA_NiceTypeName("Slave 100")] Slave_100 = 100,
		[OzA_NiceTypeName("Slave 101")] Slave_101 = 101,
		[OzA_NiceTypeName("Slave 102")] Slave_102 = 102,
		[OzA_NiceTypeName("Slave 103")] Slave_103 = 103,
		[OzA_NiceTypeName("Slave 104")] Slave_104 = 104,
		[OzA_NiceTypeName("Slave 105")] Slave_105 = 105,
		[OzA_NiceTypeName("Slave 106")] Slave_106 = 106,
		[OzA_NiceTypeName("Slave 107")] Slave_107 = 107,
		[OzA_NiceTypeName("Slave 108")] Slave_108 = 108,
		[OzA_NiceTypeName("Slave 109")] Slave_109 = 109,

		/// <summary>
		/// Because the underlying type is byte, ordering comparisons such as role &gt;
		/// OzClusterNodeRole.Slave_100 compare numbers. Master sorts lowest and Undefined highest,
		/// so a range check meant to select only slaves has to exclude both ends.
		/// </summary>
		[OzA_NiceTypeName("Slave 110")] Slave_110 = 110,
		[OzA_NiceTypeName("Slave 111")] Slave_111 = 111,
		[OzA_NiceTypeName("Slave 112")] Slave_112 = 112,
		[OzA_NiceTypeName("Slave 113")] Slave_113 = 113,
		[OzA_NiceTypeName("Slave 114")] Slave_114 = 114,
		[OzA_NiceTypeName("Slave 115")] Slave_115 = 115,
		[OzA_NiceTypeName("Slave 116")] Slave_116 = 116,
		[OzA_NiceTypeName("Slave 117")] Slave_117 = 117,
		[OzA_NiceTypeName("Slave 118")] Slave_118 = 118,
		[OzA_NiceTypeName("Slave 119")] Slave_119 = 119,
		[OzA_NiceTypeName("Slave 120")] Slave_120 = 120,
		[OzA_NiceTypeName("Slave 121")] Slave_121 = 121,
		[OzA_NiceTypeName("Slave 122")] Slave_122 = 122,
		[OzA_NiceTypeName("Slave 123")] Slave_123 = 123,
		[OzA_NiceTypeName("Slave 124")] Slave_124 = 124,
		[OzA_NiceTypeName("Slave 125")] Slave_125 = 125,
		[OzA_NiceTypeName("Slave 126")] Slave_126 = 126,
		[OzA_NiceTypeName("Slave 127")] Slave_127 = 127,
		/// <summary>
		/// From Slave_128 on, the value has its high bit set. As a byte it stays between 128 and
		/// 255, but a conversion to sbyte makes it negative; for example, (sbyte)(byte)Slave_128 is
		/// -128. Numeric handling should therefore stay on byte or a wider type.
		/// </summary>
		[OzA_NiceTypeName("Slave 128")] Slave_128 = 128,
		[OzA_NiceTypeName("Slave 129")] Slave_129 = 129,

		[OzA_NiceTypeName("Slave 130")] Slave_130 = 130,
		[OzA_NiceTypeName("Slave 131")] Slave_131 = 131,
		[OzA_NiceTypeName("Slave 132")] Slave_132 = 132,
		[OzA_NiceTypeName("Slave 133")] Slave_133 = 133,
		[OzA_NiceTypeName("Slave 134")] Slave_134 = 134,
		[OzA_NiceTypeName("Slave 135")] Slave_135 = 135,
		[OzA_NiceTypeName("Slave 136")] Slave_136 = 136,
		[OzA_NiceTypeName("Slave 137")] Slave_137 = 137,
		[OzA_NiceTypeName("Slave 138")] Slave_138 = 138,
		[OzA_NiceTypeName("Slave 139")] Slave_139 = 139,
		[OzA_NiceTypeName("Slave 140")] Slave_140 = 140,
		[OzA_NiceTypeName("Slave 141")] Slave_141 = 141,
		[OzA_NiceTypeName("Slave 142")] Slave_142 = 142,
		[OzA_NiceTypeName("Slave 143")] Slave_143 = 143,
		[OzA_NiceTypeName("Slave 144")] Slave_144 = 144,
		[OzA_NiceTypeName("Slave 145")] Slave_145 = 145,
		[OzA_NiceTypeName("Slave 146")] Slave_146 = 146,
		[OzA_NiceTypeName("Slave 147")] Slave_147 = 147,
		[OzA_NiceTypeName("Slave 148")] Slave_148 = 148,
		[OzA_NiceTypeName("Slave 149")] Slave_149 = 149,

		/// <summary>
		/// Arithmetic on roles works on the underlying number. Slave_150 + 1 is Slave_151, but
		/// Slave_254 + 1 is Undefined, and in an unchecked context Undefined + 1 wraps to Master,
		/// so stepping through roles needs an explicit bound.
		/// </summary>
		[OzA_NiceTypeName("Slave 150")] Slave_150 = 150,
		[OzA_NiceTypeName("Slave 151")] Slave_151 = 151,
		[OzA_NiceTypeName("Slave 152")] Slave_152 = 152,
		[OzA_NiceTypeName("Slave 153")] Slave_153 = 153,
		[OzA_NiceTypeName("Slave 154")] Slave_154 = 154,
		[OzA_NiceTypeName("Slave 155")] Slave_155 = 155,
		[OzA_NiceTypeName("Slave 156")] Slave_156 = 156,
		[OzA_NiceTypeName("Slave 157")] Slave_157 = 157,
		[OzA_NiceTypeName("Slave 158")] Slave_158 = 158,
		[OzA_NiceTypeName("Slave 159")] Slave_159 = 159,
		[OzA_NiceTypeName("Slave 160")] Slave_160 = 160,
		[OzA_NiceTypeName("Slave 161")] Slave_161 = 161,
		[OzA_NiceTypeName("Slave 162")] Slave_162 = 162,
		[OzA_NiceTypeName("Slave 163")] Slave_163 = 163,
		[OzA_NiceTypeName("Slave 164")] Slave_164 = 164,
		[OzA_NiceTypeName("Slave 165")] Slave_165 = 165,
		[OzA_NiceTypeName("Slave 166")] Slave_166 = 166,
		[OzA_NiceTypeName("Slave 167")] Slave_167 = 167,
		[OzA_NiceTypeName("Slave 168")] Slave_168 = 168,
		[OzA_NiceTypeName("Slave 169")] Slave_169 = 169,

		[OzA_NiceTypeName("Slave 170")] Slave_170 = 170,
		[OzA_NiceTypeName("Slave 171")] Slave_171 = 171,
		[OzA_NiceTypeName("Slave 172")] Slave_172 = 172,
		[OzA_NiceTypeName("Slave 173")] Slave_173 = 173,
		[OzA_NiceTypeName("Slave 174")] Slave_174 = 174,
		[OzA_NiceTypeName("Slave 175")] Slave_175 = 175,
		[OzA_NiceTypeName("Slave 176")] Slave_176 = 176,
		[OzA_NiceTypeName("Slave 177")] Slave_177 = 177,
		[OzA_NiceTypeName("Slave 178")] Slave_178 = 178,
		[OzA_NiceTypeName("Slave 179")] Slave_179 = 179,
		[OzA_NiceTypeName("Slave 180")] Slave_180 = 180,
		[OzA_NiceTypeName("Slave 181")] Slave_181 = 181,
		[OzA_NiceTypeName("Slave 182")] Slave_182 = 182,
		[OzA_NiceTypeName("Slave 183")] Slave_183 = 183,
		[OzA_NiceTypeName("Slave 184")] Slave_184 = 184,
		[OzA_NiceTypeName("Slave 185")] Slave_185 = 185,
		[OzA_NiceTypeName("Slave 186")] Slave_186 = 186,
		[OzA_NiceTypeName("Slave 187")] Slave_187 = 187,
		[OzA_NiceTypeName("Slave 188")] Slave_188 = 188,
		[OzA_NiceTypeName("Slave 189")] Slave_189 = 189,

		/// <summary>
		/// Enum.GetValues on this type returns 256 members, one per byte value, in ascending
		/// numeric order from Master through all slaves to Undefined.
		/// </summary>
		[OzA_NiceTypeName("Slave 190")] Slave_190 = 190,
		[OzA_NiceTypeName("Slave 191")] Slave_191 = 191,
		[OzA_NiceTypeName("Slave 192")] Slave_192 = 192,
		[OzA_NiceTypeName("Slave 193")] Slave_193 = 193,
		[OzA_NiceTypeName("Slave 194")] Slave_194 = 194,
		[OzA_NiceTypeName("Slave 195")] Slave_195 = 195,
		[OzA_NiceTypeName("Slave 196")] Slave_196 = 196,
		[OzA_NiceTypeName("Slave 197")] Slave_197 = 197,
		[OzA_NiceTypeName("Slave 198")] Slave_198 = 198,
		[OzA_NiceTypeName("Slave 199")] Slave_199 = 199,
		[OzA_NiceTypeName("Slave 200")] Slave_200 = 200,
		[OzA_NiceTypeName("Slave 201")] Slave_201 = 201,
		[OzA_NiceTypeName("Slave 202")] Slave_202 = 202,
		[OzA_NiceTypeName("Slave 203")] Slave_203 = 203,
		[OzA_NiceTypeName("Slave 204")] Slave_204 = 204,
		[OzA_NiceTypeName("Slave 205")] Slave_205 = 205,
		[OzA_NiceTypeName("Slave 206")] Slave_206 = 206,
		[OzA_NiceTypeName("Slave 207")] Slave_207 = 207,
		[OzA_NiceTypeName("Slave 208")] Slave_208 = 208,
		[OzA_NiceTypeName("Slave 209")] Slave_209 = 209,

		/// <summary>
		/// Every byte value from 0 to 255 has a member, so Enum.IsDefined is true for any role cast
		/// from a byte and cannot catch out-of-range input at that width. An int cast unchecked to
		/// this type keeps only its low byte: 256 becomes Master and 300 becomes Slave_44.
		/// </summary>
		[OzA_NiceTypeName("Slave 210")] Slave_210 = 210,
		[OzA_NiceTypeName("Slave 211")] Slave_211 = 211,
		[OzA_NiceTypeName("Slave 212")] Slave_212 = 212,
		[OzA_NiceTypeName("Slave 213")] Slave_213 = 213,
		[OzA_NiceTypeName("Slave 214")] Slave_214 = 214,
		[OzA_NiceTypeName("Slave 215")] Slave_215 = 215,
		[OzA_NiceTypeName("Slave 216")] Slave_216 = 216,
		[OzA_NiceTypeName("Slave 217")] Slave_217 = 217,
		[OzA_NiceTypeName("Slave 218")] Slave_218 = 218,
		[OzA_NiceTypeName("Slave 219")] Slave_219 = 219,
		[OzA_NiceTypeName("Slave 220")] Slave_220 = 220,
		[OzA_NiceTypeName("Slave 221")] Slave_221 = 221,
		[OzA_NiceTypeName("Slave 222")] Slave_222 = 222,
		[OzA_NiceTypeName("Slave 223")] Slave_223 = 223,
		[OzA_NiceTypeName("Slave 224")] Slave_224 = 224,
		[OzA_NiceTypeName("Slave 225")] Slave_225 = 225,
		[OzA_NiceTypeName("Slave 226")] Slave_226 = 226,
		[OzA_NiceTypeName("Slave 227")] Slave_227 = 227,
		[OzA_NiceTypeName("Slave 228")] Slave_228 = 228,
		[OzA_NiceTypeName("Slave 229")] Slave_229 = 229,

		[OzA_NiceTypeName("Slave 230")] Slave_230 = 230,
		[OzA_NiceTypeName("Slave 231")] Slave_231 = 231,
		[OzA_NiceTypeName("Slave 232")] Slave_232 = 232,
		[OzA_NiceTypeName("Slave 233")] Slave_233 = 233,
		[OzA_NiceTypeName("Slave 234")] Slave_234 = 234,
		[OzA_NiceTypeName("Slave 235")] Slave_235 = 235,
		[OzA_NiceTypeName("Slave 236")] Slave_236 = 236,
		[OzA_NiceTypeName("Slave 237")] Slave_237 = 237,
		[OzA_NiceTypeName("Slave 238")] Slave_238 = 238,
		[OzA_NiceTypeName("Slave 239")] Slave_239 = 239,
		[OzA_NiceTypeName("Slave 240")] Slave_240 = 240,
		[OzA_NiceTypeName("Slave 241")] Slave_241 = 241,
		[OzA_NiceTypeName("Slave 242")] Slave_242 = 242,
		[OzA_NiceTypeName("Slave 243")] Slave_243 = 243,
		[OzA_NiceTypeName("Slave 244")] Slave_244 = 244,
		[OzA_NiceTypeName("Slave 245")] Slave_245 = 245,
		[OzA_NiceTypeName("Slave 246")] Slave_246 = 246,
		[OzA_NiceTypeName("Slave 247")] Slave_247 = 247,
		[OzA_NiceTypeName("Slave 248")] Slave_248 = 248,
		[OzA_NiceTypeName("Slave 249")] Slave_249 = 249,

		/// <summary>
		/// Slave_250 to Slave_254 fill the last values below Undefined. No number remains for a
		/// further slave, because 255 is taken by Undefined.
		/// </summary>
		[OzA_NiceTypeName("Slave 250")] Slave_250 = 250,
		[OzA_NiceTypeName("Slave 251")] Slave_251 = 251,
		[OzA_NiceTypeName("Slave 252")] Slave_252 = 252,
		[OzA_NiceTypeName("Slave 253")] Slave_253 = 253,
		[OzA_NiceTypeName("Slave 254")] Slave_254 = 254,

		/// <summary>
		/// Undefined sits at 255, the byte maximum, not at 0. The default value of this enum is
		/// therefore Master, and so is every uninitialised field or new array element of this type.
		/// Code that needs a role that is not yet assigned must set Undefined explicitly.
		/// </summary>
		[OzA_NiceTypeName("Undefined")] Undefined = 255
	}
}

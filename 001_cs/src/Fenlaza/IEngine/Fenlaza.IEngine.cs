/*
 * Declares the shared data types and numeric codes of the engine API: two point structs and a set
 * of enums whose explicit values fix how fingers, palms, formats, speeds, modalities, settings and
 * error codes are numbered. CriticalPoint and Minutiae share one layout of a byte angle, ushort
 * coordinates and a byte-backed type enum. The System import supplies the Obsolete attribute used
 * on several members.
 */
using System;

namespace Fenlaza.IEngine
{
	/// <summary>
	/// Field-for-field the same shape as Minutiae, with type telling a core from a delta.
	/// </summary>
	public struct CriticalPoint
	{
		/// <summary>
		/// Stored in one byte, so the angle can only hold 0 to 255.
		/// </summary>
		public byte angle;
		/// <summary>
		/// Coordinates are unsigned 16-bit, so they cannot be negative and top out at 65535.
		/// </summary>
		public ushort x;
		public ushort y;
		public CriticalPointType type;
	}

	/// <summary>
	/// There is no zero member, so a default CriticalPoint has a type of 0 that names neither Core
	/// nor Delta.
	/// </summary>
	public enum CriticalPointType : byte
	{
		Core = 1,
		Delta = 2
	}

	public enum ExtractorAlgorithmSpeed : int
	{
		EXTRACTOR_SPEED_NORMAL = 0,
		EXTRACTOR_SPEED_FAST = 2,
		EXTRACTOR_SPEED_FASTEST = 4,
		EXTRACTOR_SPEED_AFIS = 8
	}

	/// <summary>
	/// Unknown is 0 and so is the default; the right hand takes 1 to 5 and the left 6 to 10, each
	/// from thumb to little finger.
	/// </summary>
	public enum FingerPosition : int
	{
		Unknown = 0,
		RightThumb = 1,
		RightIndex = 2,
		RightMiddle = 3,
		RightRing = 4,
		RightLittle = 5,
		LeftThumb = 6,
		LeftIndex = 7,
		LeftMiddle = 8,
		LeftRing = 9,
		LeftLittle = 10
	}

	public enum FingerprintClass : byte
	{
		Unknown = 0,
		LeftLoop = 1,
		RightLoop = 2,
		Arch = 3,
		Whorl = 4
	}

	internal struct IDKitVersion
	{
		public uint Major;
		public uint Minor;
	}

	/// <summary>
	/// NoError and Ok share 0, so comparing with either matches the same value. Codes fall in
	/// bands: 11xx, 12xx, 13xx and 14xx.
	/// </summary>
	public enum IEngineExceptionCode : int
	{
		NoError = 0,
		Ok = 0,
		BadParam = 1101,
		NoFingerprint = 1102,
		DbOpen = 1111,
		DbFailed = 1112,
		DbOpenAccessDenied = 1113,
		BlankImage = 1114,
		BadImage = 1115,
		Init = 1116,
		File = 1117,
		BadUser = 1118,
		BadIndex = 1119,
		Memory = 1120,
		NullParam = 1121,
		Other = 1122,
		NoImage = 1123,
		Internal = 1124,
		NonExistingId = 1125,
		DuplicateId = 1126,
		BadUserId = 1127,
		DbFull = 1128,
		BadLicense = 1129,
		ExpiredLicense = 1130,
		MissingDll = 1131,
		BadFormat = 1132,
		BadValue = 1133,
		InconsistentSize = 1134,
		BadTemplate = 1135,
		QuerySyntax = 1136,
		BadCryptKey = 1140,
		Ssl = 1141,
		UserFull = 1142,
		DbMissingTable = 1143,
		DbBadVersion = 1144,
		SrvFailed = 1201,
		Constr = 1202,
		ConType = 1203,
		NotConnected = 1204,
		MaxClients = 1205,
		/// <summary>
		/// Both obsolete codes keep their numbers, but referencing them draws a compile-time
		/// warning that names Temporary (1208).
		/// </summary>
		[Obsolete("Replaced by IEngineExceptionCode.Temporary")]
		NoNode = 1206,
		[Obsolete("Replaced by IEngineExceptionCode.Temporary")]
		NodeDisconnected = 1207,
		Temporary = 1208,
		Protocol = 1209,
		Password = 1210,
		NotSupported = 1211,
		SoapFailed = 1212,
		PluginCannotLoad = 1300,
		PluginUnknown = 1301,
		PluginNotFound = 1302,
		PluginDuplicateID = 1303,
		PluginUidInconsistency = 1304,
		Disposed = 1401,
		BoundFingerprint = 1402
	}

	public enum ImageFormat : int
	{
		BMP = 0,
		PNG = 1,
		JPEG = 2,
		GIF = 3,
		TIFF = 4,
		WSQ = 5,
		JPEG2K = 6
	}

	public enum IrisImageType : int
	{
		IrisImageTypeDefault = 0,
		IrisImageTypeIsoType2 = 1,
		IrisImageTypeIsoType3 = 2,
		IrisImageTypeIsoType7 = 3
	}

	public enum IrisPosition : int
	{
		UnknownEye = 0,
		RightEye = 1,
		LeftEye = 2
	}

	/// <summary>
	/// Values are not contiguous or ordered: palm areas use 20 to 38 and 81 to 86, while soles,
	/// toes and feet use 60 to 79. Nothing is 0, and none of these overlap FingerPosition's 0 to
	/// 10.
	/// </summary>
	public enum LargePrintPosition : int
	{
		UnknownPalm = 20,
		RightFullPalm = 21,
		RightWritersPalm = 22,
		LeftFullPalm = 23,
		LeftWritersPalm = 24,
		RightLowerPalm = 25,
		RightUpperPalm = 26,
		LeftLowerPalm = 27,
		LeftUpperPalm = 28,
		RightOther = 29,
		LeftOther = 30,
		RightInterdigital = 31,
		RightThenar = 32,
		RightHypothenar = 33,
		LeftInterdigital = 34,
		LeftThenar = 35,
		LeftHypothenar = 36,
		RightGrasp = 37,
		LeftGrasp = 38,
		RightCarpalDeltaArea = 81,
		LeftCarpalDeltaArea = 82,
		RightFullPalmIncludingWritersPalm = 83,
		LeftFullPalmIncludingWritersPalm = 84,
		RightWristBracelet = 85,
		LeftWristBracelet = 86,
		UnknownSole = 60,
		SoleRightFoot = 61,
		SoleLeftFoot = 62,
		UnknownToe = 63,
		RightBigToe = 64,
		RightSecondToe = 65,
		RightMiddleToe = 66,
		RightFourthToe = 67,
		RightLittleToe = 68,
		LeftBigToe = 69,
		LeftSecondToe = 70,
		LeftMiddleToe = 71,
		LeftFourthToe = 72,
		LeftLittleToe = 73,
		FrontBallOfRightFoot = 74,
		BackHeelOfRightFoot = 75,
		FrontBallOfLeftFoot = 76,
		BackHeelOfLeftFoot = 77,
		RightMiddleOfFoot = 78,
		LeftMiddleOfFoot = 79
	}

	/// <summary>
	/// The single modalities are the powers of two 1, 2, 4 and 8. MODALITY_ALL, 65535, sets all
	/// sixteen low bits. There is no Flags attribute, so a combined value such as 3 prints as a
	/// number.
	/// </summary>
	public enum MatchingModalities : int
	{
		MODALITY_FINGER = 1,
		MODALITY_FACE = 2,
		MODALITY_LARGE_PRINT = 4,
		MODALITY_IRIS = 8,
		MODALITY_ALL = 65535
	}

	public struct Minutiae
	{
		public byte angle;
		public ushort x;
		public ushort y;
		public MinutiaeType type;
	}

	public enum MinutiaeType : byte
	{
		/// <summary>
		/// Bifurcation is 0, so a default Minutiae reads as a bifurcation.
		/// </summary>
		Bifurcation = 0,
		Ending = 1
	}

	/// <summary>
	/// Settings are numbered 0 to 18, and the statistics entries are numbered 1011 to 1015.
	/// </summary>
	internal enum Parameters : int
	{
		CFG_BEST_CANDIDATES_COUNT = 0,
		CFG_SIMILARITY_THRESHOLD = 1,
		[Obsolete]
		CFG_SCANNER_TYPE = 2,
		CFG_RESOLUTION_DPI = 3,
		CFG_MAX_ROTATION = 4,
		CFG_STORE_IMAGES = 5,
		CFG_IDENTIFICATION_SPEED = 6,
		CFG_NETWORK_COMPRESSION = 7,
		CFG_LOG_LEVEL = 8,
		[Obsolete]
		CFG_MIN_MATCHING_FINGERPRINTS = 9,
		CFG_MAX_TEMPLATE_SIZE = 10,
		CFG_JPEG2K_COMPRESSION_RATIO = 11,
		CFG_WSQ_BITRATE = 12,
		CFG_DB_IMAGE_FORMAT = 13,
		CFG_LOAD_IMAGES = 14,
		CFG_MAX_ODBC_LOADING_THREADS = 15,
		CFG_ICS_TEMPLATE_VERSION = 16,
		CFG_EXTRACT_CRITICAL_POINTS = 17,
		CFG_EXTRACTOR_ALGORITHM = 18,
		CFG_STATS_LINEAR_SECS = 1011,
		CFG_STATS_LINEAR_NANO = 1012,
		CFG_STATS_CONSTANT_SECS = 1013,
		CFG_STATS_CONSTANT_NANO = 1014,
		CFG_STATS_TEMPLATE_COUNT = 1015
	}

	public enum ScannerType : int
	{
		General = 0,
		Rolled = 6
	}

	/// <summary>
	/// Numbering starts at 1, so the default value 0 is not a named format.
	/// </summary>
	public enum TemplateFormat : int
	{
		ICS = 1,
		ANSI = 2,
		ISO = 3,
		ANSI_PLUS = 4,
		ISO_PLUS = 5,
		ISO19794_2_2011 = 6
	}
}

/*
 * Reads a picture file's EXIF metadata through System.Drawing and turns a chosen set of tags into
 * display strings, most of them a Japanese label, a colon and the value. The ExifTag enum supplies
 * the numeric IDs that GetExifInfo matches against each PropertyItem.Id. GetExifInfo loads the
 * image, takes its PropertyItems, disposes the image, and then walks the items. Rational tags are
 * decoded inline, while byte, text, integer and undefined values go through ConvertValueItem, and
 * several coded numbers are then mapped to names. Results land in private string fields that start
 * empty and are read through get-only properties, so GetExifInfo must run before the properties
 * mean anything.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;

namespace JalviVio
{
	// EXIFタグ番号定義
	enum ExifTag
	{
		/* exif内で使用するタグ */
		ImageWidth = 0x100,                        /* 画像の幅                         */
		ImageLength = 0x101,                       /* 画像の高さ                       */
		BitsPerSample = 0x102,                     /* 各色成分のビット数               */
		Compression = 0x103,                       /* 圧縮の種類                       */
		PhotometricInterpretation = 0x106,         /* 画素構成                         */
		FillOrder = 0x10A,                         /* 論理データの並び                 */
		DocumentName = 0x10D,                      /* 文章名称                         */
		ImageDescription = 0x10E,                  /* 画像タイトル                     */
		Make = 0x10F,                              /* 製造メーカ名                     */
		Model = 0x110,                             /* 製造メーカモデル名               */
		StripOffsets = 0x111,                      /* 画像データの位置                 */
		Orientation = 0x112,                       /* 画像の向き                       */
		SamplesPerPixel = 0x115,                   /* 各画素コンポーネント数           */
		RowsPerStrip = 0x116,                      /* 画像データの構成単位となる列数   */
		StripByteCounts = 0x117,                   /* 圧縮された画像データサイズ       */
		XResolution = 0x11A,                       /* 画像の水平方向の解像度           */
		YResolution = 0x11B,                       /* 画像の垂直方向の解像度           */
		PlanarConfiguration = 0x11C,               /* 画像コンポーネントの配列         */
		ResolutionUnit = 0x128,                    /* 画像解像度の単位                 */
		TransferFunction = 0x12D,                  /* 画像良くの伝達関数               */
		Software = 0x131,                          /* 画像処理ソフト名の表示           */
		DateTime = 0x132,                          /* 画像変更の日時                   */
		Artist = 0x13B,                            /* 人名                             */
		WhitePoint = 0x13E,                        /* 参照白色点の色度座標             */
		PrimaryChromaticities = 0x13F,             /* 使用原色の色度座標               */
		TransferRange = 0x156,                     /* 画像の伝達関数の値の範囲         */
		JPEGProc = 0x200,                          /* JPEG圧縮方式                     */
		JPEGInterchangeFormat = 0x201,             /* JPEGのSOIマーカへのオフセット    */
		JPEGInterchangeFormatLength = 0x202,       /* SOIマーカから終了符号迄の長さ    */
		YCbCrCoefficients = 0x211,                 /* 色空間変換を行うマトリックス係数 */
		YCbCrSubSampling = 0x212,                  /* Cb,Cr 成分のサブサンプリング比   */
		YCbCrPositioning = 0x213,                  /* Cb,Cr 成分の画素の位置決め       */
		ReferenceBlackWhite = 0x214,               /* 参照黒色点，参照白色点のCb,Cr値  */
		CFARepeatPatternDimX = 0x828D,             /* CFA繰り返しパターン格子状ダイヤのDx      */
		CFARepeatPatternDimY = 0x828E,             /* CFA繰り返しパターン格子状ダイヤのDy      */
		BatteryLevel = 0x828F,                     /* 電池レベル                               */
		Copyright = 0x8298,                        /* 撮影著作権者および編集著作権者の表示     */
		ExposureTime = 0x829A,                     /* 露光時間（シャッタースピード）           */
		FNumber = 0x829D,                          /* Ｆナンバー                               */
		IPTC_NAA = 0x83BB,                         /* IPTC/NAAレコード                         */
		ExifOffset = 0x8769,                       /* Exif IFDへのオフセット                   */
		InterColorProfile = 0x8773,                /* カラープロファイルデータまたはそのデータ格納領域名        */
		ExposureProgram = 0x8822,                  /* 露光プログラム                           */
		SpectralSensitivity = 0x8824,              /* 光に対するカメラの分光感度               */
		GPSInfo = 0x8825,                          /* GPS IFD へのオフセット                   */
		ISOSpeedRatings = 0x8827,                  /* ISO スピードレートの数値                 */
		OECF = 0x8828,                             /* 光電変換関数                             */
		ExifVersion = 0x9000,                      /* Exifバージョン                           */
		DateTimeOriginal = 0x9003,                 /* 原画像データの生成日時                   */
		/// <summary>
		/// GetExifInfo fills its date-and-time field from this tag alone; DateTime and
		/// DateTimeOriginal above have no case there and are ignored.
		/// </summary>
		DateTimeDigitized = 0x9004,                /* デジタルデータの生成日時                 */
		ComponentsConfiguration = 0x9101,          /* 各コンポーネントの意味を説明             */
		CompressedBitsPerPixel = 0x9102,           /* 画像圧縮モード                           */
		ShutterSpeedValue = 0x9201,                /* シャッター速度(APEXのTv値)               */
		ApertureValue = 0x9202,                    /* レンズ絞り値(APEXのAv値)                 */
		BrightnessValue = 0x9203,                  /* 輝度BV値(APEXのBv値)                     */
		ExposureBiasValue = 0x9204,                /* 露光補正値                               */
		MaxApertureValue = 0x9205,                 /* レンズの最大絞り値(APEXのAv値)           */
		SubjectDistance = 0x9206,                  /* 被写体までの距離                         */
		MeteringMode = 0x9207,                     /* 測光方式                                 */
		LightSource = 0x9208,                      /* 光源                                     */
		Flash = 0x9209,                            /* フラッシュの発光                         */
		FocalLength = 0x920A,                      /* レンズ焦点距離                           */
		MakerNote = 0x927C,                        /* メーカーノート                           */
		UserComment = 0x9286,                      /* ユーザーコメント                         */
		SubSecTime = 0x9290,                       /* DataTimeの秒以下の値                     */
		SubSecTimeOriginal = 0x9291,               /* DataTimeOriginalの秒以下の値             */
		SubSecTimeDigitized = 0x9292,              /* DataTimeDigitizedの秒以下の値            */
		FlashPixVersion = 0xA000,                  /* FlashPixのバージョン                     */
		ColorSpace = 0xA001,                       /* 色空間情報                               */                      
		ExifImageWidth = 0xA002,                   /* 実際の画像データの幅                     */
		ExifImageLength = 0xA003,                  /* 実際の画像データの高さ                   */
		InteroperabilityOffset = 0xA005,           /* Interoperability IFD へのポインタ        */
		FlashEnergy = 0xA20B,                      /* フラッシュ発光エネルギー                 */
		SpatialFrequencyResponse = 0xA20C,         /* 空間周波数応答                           */
        FocalPlaneXResolution = 0xA20E,            /* Xの焦点面解像度                          */
		FocalPlaneYResolution = 0xA20F,            /* Yの焦点面解像度                          */
		FocalPlaneResolutionUnit = 0xA210,         /* 焦点面解像度単位                         */
		SubjectLocation = 0xA214,                  /* 被写体位置                               */
		ExposureIndex = 0xA215,                    /* 露光インデックス                         */
		SensingMethod = 0xA217,                    /* 撮像方式                                 */
		FileSource = 0xA300,                       /* ファイルソース                           */
		SceneType = 0xA301,                        /* シーンタイプ                             */
		/// <summary>
		/// GetExifInfo builds the SceneType property from this tag, not from SceneType at 0xA301,
		/// mapping codes 0 to 3 to standard, landscape, portrait and night.
		/// </summary>
		SceneCaptureType = 0xA406,                 /* シーンタイプ                             */
	};

	/// <summary>
	/// Holds one picture's selected EXIF values as ready-to-show strings; create it, call
	/// GetExifInfo with a file name, then read the properties.
	/// </summary>
	public class ExifInfo
	{
		/// <summary>
		/// Each field holds a finished display string, the label, a colon and the value, except
		/// m_DateTime, which holds the decoded value with no label.
		/// </summary>
		private string m_Make;						// メーカ名
		private string m_Model;						// 機種名
		private string m_Software;					// 使用ソフトウェア名
		private string m_DateTime;					// 撮影日時
		private string m_Artist;					// 作者
		private string m_Copyright;					// 著作権者
		private string m_FNumber;					// F値
		private string m_ExposureProgram;			// 露出プログラム
		private string m_ISOSpeedRatings;			// ISOスピードレート
		private string m_ExposureTime;				// シャッタースピード
		private string m_ExposureBiasValue;			// 露光補正値
		private string m_MaxApertureValue;			// レンズの最大絞り値(APEXのAv値)
		private string m_SubjectDistance;			// 被写体までの距離
		private string m_MeteringMode;				// 測光方式
		private string m_LightSource;				// 光源
		private string m_Flash;						// フラッシュ発光
		private string m_FocalLength;				// レンズ焦点距離
		private string m_UserComment;				// ユーザーコメント
		private string m_SceneType;					// シーンタイプ
		
		// コンストラクタ
		public ExifInfo()
		{
			// Every field starts as an empty string, so a property for a tag the file lacks
			// returns "" rather than null.
			m_Make = "";
			m_Model = "";				
			m_Software = "";			
			m_DateTime = "";				
			m_Artist = "";				
			m_Copyright = "";				
			m_FNumber = "";				
			m_ExposureProgram = "";			
			m_ISOSpeedRatings = "";			
			m_ExposureTime = "";			
			m_ExposureBiasValue = "";		
			m_MaxApertureValue = "";		
			m_SubjectDistance = "";		
			m_MeteringMode = "";			
			m_LightSource = "";			
			m_Flash = "";				
			m_FocalLength = "";			
			m_UserComment = "";			
			m_SceneType = "";			
		}

		// Exif情報の取得
		public int GetExifInfo(string strFileName)
		{
			// Returns -1 when the trimmed file name cannot be loaded as an image and 0 otherwise,
			// even when no tag matched; a tag absent from the file leaves its field as it was
			// before the call.
			Image img;
			PropertyItem[] propItems;
			int i;
			PropertyItem propItem;

			Encoding enc = new ASCIIEncoding();
			string strValue;
			float fNumerator, fDenominator;
			UInt32 uiNumerator, uiDenominator, uiValue;
			float fNum, fDenom;

			// Any exception from Image.FromFile, such as a missing file or an unsupported format,
			// is caught and reported only as -1, so the caller cannot tell the causes apart.
			try
			{
				// Image読み込み
				img = Image.FromFile(strFileName.Trim());
			}
			catch
			{
				return -1;
			}

			// PropertyItems取得
			propItems = img.PropertyItems;
			// Image開放: the items are copies, so the file is released before they are read.
			img.Dispose();

			// PropertyItem列挙
			for(i=0; i< propItems.Length; i++)
			{
				propItem = propItems[i];
				// strValue carries only the label for the current tag and is reset for each item,
				// so a label never leaks from one tag into the next.
				strValue = "";

				// Items are dispatched on their numeric tag ID; an ID with no case reaches default
				// and is ignored. If a file held the same tag twice, the later item would
				// overwrite the earlier field.
				switch(propItem.Id)
				{
					// メーカー名
					case (int)ExifTag.Make:
						strValue = "メーカー名";
						m_Make = strValue + ":" + ConvertValueItem(propItem);
						break;

					// モデル名
					case (int)ExifTag.Model:
						strValue = "機種名";
						m_Model = strValue + ":" + ConvertValueItem(propItem);
						break;

					// シャッター速度
					case (int)ExifTag.ExposureTime:
						strValue = "シャッター速度";
						// Type 5 is an unsigned rational: numerator in bytes 0 to 3, denominator
						// in bytes 4 to 7. Any other type skips the item through continue, which
						// moves on to the next item of the loop.
						if(propItem.Type!=5)
						{
							continue;
						}
						uiNumerator =  BitConverter.ToUInt32(propItem.Value, 0);
						uiDenominator = BitConverter.ToUInt32(propItem.Value, 4);
						// Times under a second are shown as 1/n with n = denominator / numerator
						// in integer division, so 1/250 gives ":1/250秒" and 10/2500 also gives
						// 1/250. Otherwise numerator / denominator is shown, so 30/10 gives ":3秒"
						// and 15/10 truncates to ":1秒".
						if(uiNumerator<uiDenominator)
						{
							uiValue = uiDenominator/ uiNumerator;
							m_ExposureTime = strValue + ":1/" + uiValue.ToString() + "秒";
						}
						else
						{
							uiValue = uiNumerator/ uiDenominator;
							m_ExposureTime = strValue + ":" + uiValue.ToString() + "秒";
						}
						break;

					// F値
					case (int)ExifTag.FNumber:
						strValue = "絞り";
						if(propItem.Type!=5)
						{
							continue;
						}
						// The rational halves become floats before dividing, so the fraction
						// survives and is shown with one decimal: 28/10 gives ":F2.8".
						fNum =  BitConverter.ToUInt32(propItem.Value, 0);
						fDenom =  BitConverter.ToUInt32(propItem.Value, 4);
						fNum = fNum / fDenom;
						m_FNumber = strValue + ":F" + string.Format("{0:f1}",fNum);
						break;

					// 作者名
					case (int)ExifTag.Artist:
						strValue = "作者名";
						m_Artist =  strValue + ":" + ConvertValueItem(propItem);
						break;

					// 著作権者
					case (int)ExifTag.Copyright:
						strValue = "撮影著作権者/編集著作権者";
						m_Copyright =  strValue + ":" + ConvertValueItem(propItem);
						break;
					
					// 画像処理ソフト名の表示
					case (int)ExifTag.Software:
						strValue = "使用ソフトウェア名";
						m_Software =  strValue + ":" + ConvertValueItem(propItem);
						break;

					// 露光プログラム
					case (int)ExifTag.ExposureProgram:
						strValue = "露出プログラム";
						m_ExposureProgram = ConvertValueItem(propItem);
						// ConvertValueItem returns the code as decimal text, which is parsed back
						// to an int and mapped to a mode name; a code above 8 leaves only the
						// label and colon.
						switch(int.Parse(m_ExposureProgram))
						{
							case 0:
								m_ExposureProgram = "未定義";
								break;
							case 1:
								m_ExposureProgram = "マニュアル";
								break;
							case 2:
								m_ExposureProgram = "ノーマルプログラム";
								break;
							case 3:
								m_ExposureProgram = "絞り優先";
								break;
							case 4:
								m_ExposureProgram = "シャッター優先";
								break;
							case 5:
								m_ExposureProgram = "creative プログラム";
								break;
							case 6:
								m_ExposureProgram = "action プログラム";
								break;
							case 7:
								m_ExposureProgram = "ポートレイトモード";
								break;
							case 8:
								m_ExposureProgram = "ランズケープモード";
								break;
							default:
								m_ExposureProgram = "";
								break;
						}
						m_ExposureProgram = strValue + ":" + m_ExposureProgram;
						break;

					// ISOスピードレート
					case (int)ExifTag.ISOSpeedRatings:
						strValue = "ISO";
						// The ISO value is shown as ConvertValueItem renders it, which for type 3
						// is the first 16-bit number only, such as ":200".
						m_ISOSpeedRatings = strValue + ":" + ConvertValueItem(propItem);
						break;
					
					// 露光補正値
					case (int)ExifTag.ExposureBiasValue:
						strValue = "露出補正値";
						// Type 10 is a signed rational, so both halves are read as Int32 and keep
						// their sign. The value stays an unreduced fraction with EV: -2/3 gives
						// ":-2/3EV", 1/3 gives ":+1/3EV", and a zero numerator gives ":0" with no
						// unit.
						if(propItem.Type!=10)
						{
							continue;
						}
						fNumerator =  BitConverter.ToInt32(propItem.Value, 0);
						fDenominator =  BitConverter.ToInt32(propItem.Value, 4);
						if(fNumerator < 0)
						{
							m_ExposureBiasValue = strValue + ":" + fNumerator.ToString() + "/" + 
													fDenominator.ToString() + "EV";
						}
						else if(fNumerator == 0)
						{
							m_ExposureBiasValue = strValue + ":0";
						}
						else
						{
							m_ExposureBiasValue = strValue + ":+" + 
													fNumerator.ToString() + "/" + 
													fDenominator.ToString() + "EV";
						}
						break;

					// レンズの最大絞り値(APEXのAv値)
					case (int)ExifTag.MaxApertureValue:
						strValue = "レンズ最小Ｆ値";
						// The label here reads as a lens F-number, and the stored value is an
						// F-number derived from the APEX value below, not the raw Av.
						if(propItem.Type!=5)
						{
							continue;
						}
						fNumerator =  BitConverter.ToUInt32(propItem.Value, 0);
						fDenominator =  BitConverter.ToUInt32(propItem.Value, 4);
						// The APEX Av value is turned into the F-number 2^(Av/2). For example, 30/10
						// gives "F2.8".
						fNumerator = (float)Math.Pow(2, fNumerator / fDenominator / 2);
						m_MaxApertureValue = strValue + ":F" + string.Format("{0:f1}",fNumerator);
						break;

					// 被写体までの距離
					case (int)ExifTag.SubjectDistance:
						strValue = "被写体距離";
						if(propItem.Type!=5)
						{
							continue;
						}
						// The distance rational is divided as floats and shown in metres with one
						// decimal, so 35/10 gives ":3.5m".
						fNum =  BitConverter.ToUInt32(propItem.Value, 0);
						fDenom =  BitConverter.ToUInt32(propItem.Value, 4);
						fNum = fNum / fDenom;
						m_SubjectDistance = strValue + ":" + string.Format("{0:f1}",fNum) + "m";
						break;

					// 測光方式
					case (int)ExifTag.MeteringMode:
						strValue = "測光方式";
						m_MeteringMode = ConvertValueItem(propItem);
						// The numeric code is parsed and mapped to a metering method name; codes
						// above 6 leave only the label and colon.
						switch(int.Parse(m_MeteringMode))
						{
							case 0:
								m_MeteringMode = "不明";
								break;
							case 1:
								m_MeteringMode = "平均";
								break;
							case 2:
								m_MeteringMode = "中央重点";
								break;
							case 3:
								m_MeteringMode = "スポット";
								break;
							case 4:
								m_MeteringMode = "マルチスポット";
								break;
							case 5:
								m_MeteringMode = "分割測光";
								break;
							case 6:
								m_MeteringMode = "部分測光";
								break;
							default:
								m_MeteringMode = "";
								break;
						}
						m_MeteringMode = strValue + ":" + m_MeteringMode;
						break;

					// 光源
					case (int)ExifTag.LightSource:
						strValue = "光源";
						m_LightSource = ConvertValueItem(propItem);
						// Codes are matched one by one, and 5 to 8 and 16 have no case; any
						// unlisted code leaves only the label and colon.
						switch(int.Parse(m_LightSource))
						{
							case 0:
								m_LightSource = "不明";
								break;
							case 1:
								m_LightSource = "昼光";
								break;
							case 2:
								m_LightSource = "蛍光灯";
								break;
							case 3:
								m_LightSource = "タングステン";
								break;
							case 4:
								m_LightSource = "フラッシュ";
								break;
							case 9:
								m_LightSource  = "晴天";
								break;
							case 10:
								m_LightSource  = "曇天";
								break;
							case 11:
								m_LightSource  = "日陰";
								break;
							case 12:
								m_LightSource = "昼光蛍光灯";
								break;
							case 13:
								m_LightSource = "昼白色蛍光灯";
								break;
							case 14:
								m_LightSource = "白色蛍光灯";
								break;
							case 15:
								m_LightSource = "温白色蛍光灯";
								break;
							case 17:
								m_LightSource  = "標準光 A";
								break;
							case 18:
								m_LightSource  = "標準光 B";
								break;
							case 19:
								m_LightSource  = "標準光 C";
								break;
							case 20:
								m_LightSource = "D55";
								break;
							case 21:
								m_LightSource = "D65";
								break;
							case 22:
								m_LightSource = "D75";
								break;
							case 23:
								m_LightSource = "D50";
								break;
							case 24:
								m_LightSource = "ISO studio tungsten";
								break;
							default:
								m_LightSource = "";
								break;
						}
						m_LightSource = strValue + ":" + m_LightSource;
						break;

					// フラッシュ発光
					case (int)ExifTag.Flash:
						strValue = "フラッシュ";
						m_Flash = ConvertValueItem(propItem);
						// The flash value is matched as a whole number, not bit by bit, so only
						// the combinations listed get a name. For example 0x19 is bit 0 set
						// (fired) plus the auto-mode bits 3 and 4, giving "発光(自動発光)"; an unlisted
						// combination leaves only the label.
						switch(int.Parse(m_Flash))
						{
							case 0x00:
								m_Flash = "発光なし";
								break;
							case 0x01:
								m_Flash = "発光";
								break;
							case 0x05:
								m_Flash = "発光-リターンなし";
								break;
							case 0x07:
								m_Flash = "発光-リターンあり";
								break;
							case 0x09:
								m_Flash = "発光(強制発光)";
								break;
							case 0x0d:
								m_Flash = "発光(強制発光)-リターンなし";
								break;
							case 0x0f:
								m_Flash = "発光(強制発光)-リターンあり";
								break;
							case 0x10:
								m_Flash = "発光なし(強制発光)";
								break;
							case 0x18:
								m_Flash = "発光なし(自動発光)";
								break;
							case 0x19:
								m_Flash = "発光(自動発光)";
								break;
							case 0x1d:
								m_Flash = "発光(自動発光)-リターンなし";
								break;
							case 0x1f:
								m_Flash = "発光(自動発光)-リターンあり";
								break;
							case 0x20:
								m_Flash = "ストロボ機能なし";
								break;
							case 0x41:
								m_Flash = "発光(赤目軽減)";
								break;
							case 0x45:
								m_Flash = "発光(赤目軽減)-リターンなし";
								break;
							case 0x47:
								m_Flash = "発光(赤目軽減)-リターンあり";
								break;
							case 0x49:
								m_Flash = "発光(強制発光&赤目軽減)";
								break;
							case 0x4d:
								m_Flash = "発光(強制発光&赤目軽減)-リターンなし";
								break;
							case 0x4f:
								m_Flash = "発光(強制発光&赤目軽減)-リターンあり";
								break;
							case 0x59:
								m_Flash = "発光(自動発光&赤目軽減)";
								break;
							case 0x5d:
								m_Flash = "発光(自動発光&赤目軽減)-リターンなし";
								break;
							case 0x5f:
								m_Flash = "発光(自動発光&赤目軽減)-リターンあり";
								break;
							default:
								m_Flash = "";
								break;
						}
						m_Flash = strValue + ":" + m_Flash;
						break;

					// レンズ焦点距離
					case (int)ExifTag.FocalLength:
						strValue = "レンズ焦点距離";
						if(propItem.Type!=5)
						{
							continue;
						}
						// Shown with a lowercase "f" prefix and one decimal in millimetres, so
						// 28/1 gives ":f28.0mm" and 55/10 gives ":f5.5mm".
						fNumerator =  BitConverter.ToUInt32(propItem.Value, 0);
						fDenominator =  BitConverter.ToUInt32(propItem.Value, 4);
						fNumerator = fNumerator / fDenominator;
						m_FocalLength = strValue + ":f" + string.Format("{0:f1}",fNumerator) + "mm";
						break;

					// ユーザーコメント
					case (int)ExifTag.UserComment:
						strValue = "ユーザーコメント";
						// The user comment goes through the type 7 branch of ConvertValueItem,
						// which reads the 8-byte character-code header before the text.
						m_UserComment = strValue + ":" + ConvertValueItem(propItem);
						break;

					// 撮影日時
					case (int)ExifTag.DateTimeDigitized:
						strValue = "撮影日時";
						// Unlike every other tag, the date is stored without a label, exactly as
						// the ASCII text decodes after cutting at the first NUL.
						m_DateTime = ConvertValueItem(propItem);
						break;

					// シーンタイプ
					case (int)ExifTag.SceneCaptureType:
						strValue = "撮影シーン";
						m_SceneType = ConvertValueItem(propItem);
						// Unlike the other coded tags, an unknown scene code is shown as "不明"
						// rather than an empty value.
						switch(int.Parse(m_SceneType))
						{
							case 0:
								m_SceneType = "標準";
								break;
							case 1:
								m_SceneType = "風景";
								break;
							case 2:
								m_SceneType = "人物";
								break;
							case 3:
								m_SceneType = "夜景";
								break;
							default:
								m_SceneType = "不明";
								break;
						}
						m_SceneType = strValue + ":" + m_SceneType;
						break;

					default:
						break;
				};
			}

			// 0 only means the file loaded; callers find out which tags were present by checking
			// which properties are non-empty.
			return 0;
		}

		// PropertyItemを変換
		private string ConvertValueItem(PropertyItem propItem)
		{
			// Turns a PropertyItem's bytes into text according to its EXIF type code. Numeric
			// types read only the first value, and a type with no case here, such as 10 (signed
			// rational), gives an empty string.
			Encoding enc = new ASCIIEncoding();
			string strValue="";
			switch(propItem.Type)
			{
				case 1: 
				{
					// Any exception from the read is caught and iValue keeps 0, so this branch
					// then returns "0".
					int iValue = 0;
					try
					{
						iValue = BitConverter.ToChar(propItem.Value, 0);
					}
					catch
					{
					}
					strValue = iValue.ToString(); 
					break;
				}
				case 2: 
				{
					// ASCII text is cut at the first NUL, which drops the terminator and anything
					// after it; with no NUL the whole buffer is kept.
					strValue = enc.GetString(propItem.Value); 
					int iSearch;
					if((iSearch = strValue.IndexOf("\0")) != -1)
					{
						strValue = strValue.Substring(0, iSearch);
					}
					break;
				}
				case 3: 
				{
					// Only the first 16-bit value is read, so a tag holding several shorts is
					// shown by its first one alone.
					UInt16 uiValue = BitConverter.ToUInt16(propItem.Value, 0);
					strValue = uiValue.ToString();
					break;
				}
				case 4: 
				{
					// Only the first 32-bit value is read and shown as an unsigned decimal.
					UInt32 uiValue = BitConverter.ToUInt32(propItem.Value, 0);
					strValue = uiValue.ToString(); 
					break;
				}
				case 5: 
				{
					UInt32 uiNumerator =  BitConverter.ToUInt32(propItem.Value, 0);
					UInt32 uiDenominator = BitConverter.ToUInt32(propItem.Value, 4);
					// The rational is left unreduced and undivided as text, such as "28/10"; the
					// callers that need a number decode type 5 themselves.
					strValue = uiNumerator.ToString()+"/"+uiDenominator.ToString(); 
					break;
				}
				case 7: 
				{
					// Undefined, as the user comment: its first 8 bytes name the character code
					// ("ASCII", "UNICODE", ...) and the text follows.
					if(propItem.Value.Length > 8)
					{
						// Only the first 7 header bytes are compared, so a "UNICODE" header
						// decodes the rest as UTF-16 little endian and any other header decodes as
						// ASCII. Trailing NULs and spaces are trimmed; a value of 8 bytes or fewer
						// stays empty.
						strValue = (enc.GetString(propItem.Value, 0, 7) == "UNICODE" ? Encoding.Unicode : enc).GetString(propItem.Value, 8, propItem.Value.Length - 8).TrimEnd('\0', ' ');
					}
					break;
				}
			}

			// An unhandled type code returns the empty string set at the start.
			return strValue;
		}

		// メーカー名
		public string Make
		{
			get
			{
				// Empty until GetExifInfo finds the tag; otherwise the label, a colon and the
				// decoded text.
				return m_Make;
			}
		}

		// 機種名
		public string Model
		{
			get
			{
				return m_Model;
			}
		}

		// 使用ソフトウェア名
		public string Software
		{
			get
			{
				return m_Software;
			}
		}

		// 撮影日時
		public string DateTime
		{
			get
			{
				// The only property without a label prefix, because GetExifInfo stores the decoded
				// date text as is.
				return m_DateTime;
			}
		}

		// 作者
		public string Artist
		{
			get
			{
				return m_Artist;
			}
		}

		// 著作権者
		public string Copyright
		{
			get
			{
				return m_Copyright;
			}
		}

		// F値
		public string FNumber
		{
			get
			{
				// Holds the one-decimal F-number built from the FNumber rational, or "" if the tag
				// was absent or not type 5.
				return m_FNumber;
			}
		}

		// 露出プログラム
		public string ExposureProgram
		{
			get
			{
				return m_ExposureProgram;
			}
		}

		// ISOスピードレート
		public string ISOSpeedRatings
		{
			get
			{
				return m_ISOSpeedRatings;
			}
		}

		// シャッター速度
		public string ExposureTime
		{
			get
			{
				// Holds either the "1/n" form or a whole number of seconds, depending on whether
				// the rational was below one.
				return m_ExposureTime;
			}
		}

		// 露光補正値
		public string ExposureBiasValue
		{
			get
			{
				// Holds an unreduced signed fraction with EV, or ":0" for a zero numerator, after
				// the label.
				return m_ExposureBiasValue;
			}
		}

		// レンズの最大絞り値(APEXのAv値)
		public string MaxApertureValue
		{
			get
			{
				// Holds an F-number computed from the APEX value, not the Av value itself.
				return m_MaxApertureValue;
			}
		}

		// 被写体までの距離
		public string SubjectDistance
		{
			get
			{
				return m_SubjectDistance;
			}
		}

		// 測光方式
		public string MeteringMode
		{
			get
			{
				return m_MeteringMode;
			}
		}

		// 光源
		public string LightSource
		{
			get
			{
				return m_LightSource;
			}
		}

		// フラッシュ発光
		public string Flash
		{
			get
			{
				// Holds a name only for the flash combinations GetExifInfo lists; others give the
				// label and colon alone.
				return m_Flash;
			}
		}

		// レンズ焦点距離
		public string FocalLength
		{
			get
			{
				return m_FocalLength;
			}
		}

		// ユーザーコメント
		public string UserComment
		{
			get
			{
				// Holds the decoded comment text after the label, or the label and colon alone
				// when the value was 8 bytes or fewer.
				return m_UserComment;
			}
		}

		// シーンタイプ
		public string SceneType
		{
			get
			{
				// Built from the SceneCaptureType tag and shows "不明" after the label for an
				// unknown code.
				return m_SceneType;
			}
		}
	}
}

/*
 * Shared enums and one struct for the Studio namespace, describing parts, stick and tilt axes,
 * input actions, animations, layouts and display positions. PartsStatus is what a hit test on the
 * form returns. The numeric values matter: PartsList reads one byte from serialized data and casts
 * it to PartsType, so those numbers must stay fixed and fit in a byte.
 */
using System;

namespace Studio
{
	// パーツ（フォーム含む）の種類
	public enum PartsType
	{
		/// <summary>
		/// Serialized part data stores these values as single bytes, so renumbering an entry
		/// changes how existing data is read back.
		/// </summary>
		Pointer = 0,
		Button = 1,
		Stick = 2,
		Keyboard = 3,
		TouchPad = 4,
		Screen = 5,
		GroupPanel = 6,
		FloatPanel = 7,
		Form = 99,
		Unknown = 100,
	}

    // 画面ページの種類
	public enum PageType
	{
		Page = 0,
		Prev = 1,
		Next = 2,
	}

	// スティックの動作の種類
	public enum StickType
	{
		/// <summary>
		/// These numbers start at 0, while MotionType and TiltMotionType start their axes at 1, so
		/// values from one enum can't be cast straight to another.
		/// </summary>
		x = 0,
		y = 1,
		z = 2,
		rx = 3,
		ry = 4,
		rz = 5,
		Slider = 6,
		Dial = 7,
		MouseX = 8,
		MouseY = 9,
		WheelV = 10,
		WheelH = 11,
	}

	// 切り替えアニメーションの種類
	public enum ChangeAnim
	{
		None = 0,			// 状態変化しない
		Fade = 1,			// フェード
		SlideV = 2,
		SlideH = 3,
		RotateV = 4,
		RotateH = 5,
	}

	// モーションタイプの種類
	public enum MotionType
	{
		none = 0,			// 無効
		x = 1,				// X方向
		y = 2,				// Y方向
		z = 3,				// Z方向
		rx = 4,				// X方向回転
		ry = 5,				// Y方向回転
		rz = 6,				// Z方向回転
		Slider = 7,
		Dial = 8,
	}

	// ポインタの動作
	public enum PointerType
	{
		Reset = 0,
		Move = 1,
		Down = 2,
		Up = 3,
	}

    // タッチの動作
	public enum TouchType
	{
		Reset = 0,
		Move = 1,
		Down = 2,
		Up = 3,
	}

    // マウスの動作
	public enum MouseType
	{
		Reset = 0,
		Move = 1,
		LeftDown = 2,
		MiddleDown = 3,
		RightDown = 4,
		LeftUp = 5,
		MiddleUp = 6,
		RightUp = 7,
	}

	// ボタンの押し方
	public enum PressType
	{
		Reset = 0,
		Down = 1,
		Up = 2,
		RapidOn = 3,
		RapidOff = 4,
	}

    // 傾き動作の種類
	public enum TiltMotionType
	{
		none = 0,			// 無効
		x = 1,				// X方向
		y = 2,				// Y方向
		rx = 3,				// X方向回転
		ry = 4,				// Y方向回転
		MouseX = 5,
		MouseY = 6,
		WheelV = 7,
		WheelH = 8,
		/// <summary>
		/// z and rz come after the mouse and wheel entries, so the numeric order here is not the
		/// axis order.
		/// </summary>
		z = 9,				// Z方向
		rz = 10,				// Z方向回転
	}

	// スライダータイプの動作状態
	public enum SlidePosition
	{
		Middle = 0,
		Minimum = 1,
		Maximum = 2,
	}

	// スライダータイプ
	public enum SlideType
	{
		Round = 1,
		Vertical = 2,
		Horizon = 3,
	}

    // キーボードレイアウト
	public enum KeyboardLayout
	{
        AppSetting = 0, // アプリケーション設定に従って
		English = 1,
		Japanese = 2,
	}

    // パーツ状態の種類
	public enum PartsStateType
	{
		None = 0,
		Parts = 1,
		PartsSize = 2,
	}

    // パーツのステート
    public struct PartsStatus
    {
        /// <summary>
        /// None means the hit test found nothing, and parts is then null.
        /// </summary>
        public PartsStateType type;         // 状態の種類
        public PartsOnForm parts;           // 操作中のパーツ
        /// <summary>
        /// Only meaningful when type is PartsSize.
        /// </summary>
        public int index;                   // サイズ変更の場合の位置のインデックス
    }

    // フロートパネルの表示位置
    public enum FloatPosition
    {
        Top = 0,
        Right = 1,
        Bottom = 2,
        Left = 3,
        Center = 4,
    }

    // 画面利用時の画像伸張方法
	public enum ScaleType
	{
		Centering = 0,		// オリジナルサイズで中央配置
		FitHorizon = 1,		// 横にフィット
		FitVertical = 2,	// 縦にフィット
		FitInside = 3,	    // 内側にフィット
	}

    // ナビゲーションボタンの表示位置
	[Flags]
	public enum NaviPosition
	{
		None = 0,			//ナビゲーションボタン表示なし
		Top = 0x01,
		Left = 0x02,
		Right = 0x04,
		Bottom = 0x08,
		/// <summary>
		/// All is its own bit and not the OR of Top, Left, Right and Bottom.
		/// </summary>
		All = 0x10,
	}
}

/*
 * Declares the value sets that the encoder code shares: kinds of frame, overlay animations for
 * entering and leaving, pixel formats, result codes for audio mixing and transitions, and
 * transition effects. Most members have explicit numbers, so a cast to or from int yields exactly
 * those values. Renumbering or reordering a member changes the meaning of any integer already
 * stored or exchanged.
 */
using System;
using System.Text;

namespace MediaSuite.Encoder
	{
	/// <summary>
	/// No member has an explicit value, so Video is 0, Audio 1, None 2 and Unknown 3. That makes
	/// default(FrameType) Video, not None. Inserting a member shifts every later number.
	/// </summary>
	public enum FrameType
		{
		Video,
		Audio,
		None,
		Unknown
		}

	/// <summary>
	/// Values run without gaps from 0 to 48, so default is AnimIn_None. The set holds members that
	/// have no outgoing counterpart: the PanFull directions, the Expand pair and RotateFullLeft.
	/// Because of that, PanLeftFast is 5 here but 1 in the outgoing enum, and casting by number
	/// between the two does not pair like-named animations.
	/// </summary>
	public enum ManagedOverlayAnimationIn
		{
		AnimIn_None = 0,
		AnimIn_PanFullLeft = 1,
		AnimIn_PanFullRight = 2,
		AnimIn_PanFullUp = 3,
		AnimIn_PanFullDown = 4,
		AnimIn_PanLeftFast = 5,
		AnimIn_PanLeftNormal = 6,
		AnimIn_PanLeftSlow = 7,
		AnimIn_PanRightFast = 8,
		AnimIn_PanRightNormal = 9,
		AnimIn_PanRightSlow = 10,
		AnimIn_PanUpFast = 11,
		AnimIn_PanUpNormal = 12,
		AnimIn_PanUpSlow = 13,
		AnimIn_PanDownFast = 14,
		AnimIn_PanDownNormal = 15,
		AnimIn_PanDownSlow = 16,
		AnimIn_FadeInFast = 17,
		AnimIn_FadeInNormal = 18,
		AnimIn_FadeInSlow = 19,
		AnimIn_FadeInLeftSharp = 20,
		AnimIn_FadeInLeftSoft = 21,
		AnimIn_FadeInRightSharp = 22,
		AnimIn_FadeInRightSoft = 23,
		AnimIn_FadeInUpSharp = 24,
		AnimIn_FadeInUpSoft = 25,
		AnimIn_FadeInDownSharp = 26,
		AnimIn_FadeInDownSoft = 27,
		AnimIn_PixelizeFast = 28,
		AnimIn_PixelizeNormal = 29,
		AnimIn_PixelizeSlow = 30,
		AnimIn_ElasticLeft = 31,
		AnimIn_ElasticRight = 32,
		AnimIn_ElasticUp = 33,
		AnimIn_ElasticDown = 34,
		AnimIn_ExpandHorizontal = 35,
		AnimIn_ExpandVertical = 36,
		AnimIn_ZoomIn = 37,
		AnimIn_ZoomOut = 38,
		AnimIn_ZoomInFadeIn = 39,
		AnimIn_ZoomOutFadeIn = 40,
		AnimIn_ZoomInRotate = 41,
		AnimIn_ZoomOutRotate = 42,
		AnimIn_RotateRandom = 43,
		AnimIn_RotateLeft = 44,
		AnimIn_RotateRight = 45,
		AnimIn_RotateUp = 46,
		AnimIn_RotateDown = 47,
		AnimIn_RotateFullLeft = 48
		}

	/// <summary>
	/// Values run without gaps from 0 to 43, with the Contract pair where the incoming set has
	/// Expand. Zero, the default, is AnimOut_None.
	/// </summary>
	public enum ManagedOverlayAnimationOut
		{
		AnimOut_None = 0,
		AnimOut_PanLeftFast = 1,
		AnimOut_PanLeftNormal = 2,
		AnimOut_PanLeftSlow = 3,
		AnimOut_PanRightFast = 4,
		AnimOut_PanRightNormal = 5,
		AnimOut_PanRightSlow = 6,
		AnimOut_PanUpFast = 7,
		AnimOut_PanUpNormal = 8,
		AnimOut_PanUpSlow = 9,
		AnimOut_PanDownFast = 10,
		AnimOut_PanDownNormal = 11,
		AnimOut_PanDownSlow = 12,
		AnimOut_FadeOutFast = 13,
		AnimOut_FadeOutNormal = 14,
		AnimOut_FadeOutSlow = 15,
		AnimOut_FadeOutLeftSharp = 16,
		AnimOut_FadeOutLeftSoft = 17,
		AnimOut_FadeOutRightSharp = 18,
		AnimOut_FadeOutRightSoft = 19,
		AnimOut_FadeOutUpSharp = 20,
		AnimOut_FadeOutUpSoft = 21,
		AnimOut_FadeOutDownSharp = 22,
		AnimOut_FadeOutDownSoft = 23,
		AnimOut_PixelizeFast = 24,
		AnimOut_PixelizeNormal = 25,
		AnimOut_PixelizeSlow = 26,
		AnimOut_ElasticLeft = 27,
		AnimOut_ElasticRight = 28,
		AnimOut_ElasticUp = 29,
		AnimOut_ElasticDown = 30,
		AnimOut_ContractHorizontal = 31,
		AnimOut_ContractVertical = 32,
		AnimOut_ZoomIn = 33,
		AnimOut_ZoomOut = 34,
		AnimOut_ZoomInFadeOut = 35,
		AnimOut_ZoomOutFadeOut = 36,
		AnimOut_ZoomInRotate = 37,
		AnimOut_ZoomOutRotate = 38,
		AnimOut_RotateRandom = 39,
		AnimOut_RotateLeft = 40,
		AnimOut_RotateRight = 41,
		AnimOut_RotateUp = 42,
		AnimOut_RotateDown = 43
		}

	/// <summary>
	/// The numbers are not contiguous: 0, 2, 3 and 35. A cast from 1 or from 4 to 34 gives an
	/// unnamed value, which Enum.IsDefined rejects. The default is YUV420P.
	/// </summary>
	public enum MediaPixelFormat
		{
		YUV420P = 0,
		YUVA420P = 35,
		RGB24 = 2,
		BGR24 = 3
		}

	/// <summary>
	/// Zero is Success, so a default or zero-initialised result reads as success. InsufficiantData
	/// and Ignored are separate from Error and Eof, so callers can tell a non-fatal outcome from a
	/// failure or end of input.
	/// </summary>
	public enum MixAudioReturn
		{
		Success = 0,
		Error = 1,
		InsufficiantData = 2,
		Ignored = 3,
		Eof = 4
		}

	/// <summary>
	/// Eof is 2 here, but 4 in MixAudioReturn, where 2 means InsufficiantData. Comparing raw
	/// integers across the two result enums gives the wrong answer.
	/// </summary>
	public enum TransitionReturn
		{
		Success = 0,
		Error = 1,
		Eof = 2
		}

	/// <summary>
	/// Values run without gaps from 0 to 115. None is 0, so an unset field of this type means no
	/// transition. Random and Global come after every named effect, at 114 and 115.
	/// </summary>
	public enum TransitionType
		{
		None = 0,
		AccordionHorizontalSingle = 1,
		AccordionHorizontalDouble = 2,
		AccordionVerticalSingle = 3,
		AccordionVerticalDouble = 4,
		Bubbles = 5,
		BubblesStatic = 6,
		CenterAppear = 7,
		CenterDisappear = 8,
		CenterAppearRotate = 9,
		CenterDisappearRotate = 10,
		CrumpleLeft = 11,
		CrumpleRight = 12,
		FoldLeft = 13,
		FoldRight = 14,
		DiscoAppear = 15,
		DiscoAppearRotate = 16,
		DiscoDisappear = 17,
		DiscoDisappearRotate = 18,
		DoorHorizontalOpen = 19,
		DoorHorizontalClose = 20,
		DoorVerticalOpen = 21,
		DoorVerticalClose = 22,
		PageFlipUp = 23,
		PageFlipDown = 24,
		PageFlipLeft = 25,
		PageFlipRight = 26,
		HorizontalFlip = 27,
		VerticalFlip = 28,
		Spin = 29,
		CircleFill = 30,
		Fence = 31,
		Paint = 32,
		Rings = 33,
		Bricks = 34,
		PeelUp = 35,
		PeelDown = 36,
		PeelLeft = 37,
		PeelRight = 38,
		RollUp = 39,
		RollDown = 40,
		RollLeft = 41,
		RollRight = 42,
		FunnelUp = 43,
		FunnelDown = 44,
		FunnelLeft = 45,
		FunnelRight = 46,
		PushUp = 47,
		PushDown = 48,
		PushLeft = 49,
		PushRight = 50,
		Ripple = 51,
		Static = 52,
		Slash = 53,
		Laser = 54,
		Fountain = 55,
		Ring = 56,
		VerticalLine = 57,
		HorizontalLine = 58,
		ShuffleUp = 59,
		ShuffleDown = 60,
		ShuffleLeft = 61,
		ShuffleRight = 62,
		RollInTopLeft = 63,
		RollInTopRight = 64,
		RollInBottomLeft = 65,
		RollInBottomRight = 66,
		RollOutTopRight = 67,
		RollOutTopLeft = 68,
		RollOutBottomRight = 69,
		RollOutBottomLeft = 70,
		SlantWipeTopLeft = 71,
		SlantWipeTopRight = 72,
		SlantWipeBottomLeft = 73,
		SlantWipeBottomRight = 74,
		SlideInTop = 75,
		SlideInBottom = 76,
		SlideInRight = 77,
		SlideInLeft = 78,
		SlideInTopRight = 79,
		SlideInTopLeft = 80,
		SlideInBottomRight = 81,
		SlideInBottomLeft = 82,
		SlideInCenter = 83,
		SlideOutTop = 84,
		SlideOutBottom = 85,
		SlideOutRight = 86,
		SlideOutLeft = 87,
		SlideOutTopRight = 88,
		SlideOutTopLeft = 89,
		SlideOutBottomRight = 90,
		SlideOutBottomLeft = 91,
		SlideOutCenter = 92,
		SpriteUp = 93,
		SpriteDown = 94,
		SpriteLeft = 95,
		SpriteRight = 96,
		SwingOut = 97,
		SwingIn = 98,
		SwirlClockWise = 99,
		SwirlAntiClockWise = 100,
		VenetianBlindsHorizontal = 101,
		VenetianBlindsVertical = 102,
		VenetianBlindsCheckered = 103,
		VenetianBlindsDiamond = 104,
		WeaveVertical = 105,
		WeaveHorizontal = 106,
		WeaveJigsaw = 107,
		Weave = 108,
		WipeUp = 109,
		WipeDown = 110,
		WipeLeft = 111,
		WipeRight = 112,
		AlphaBlend = 113,
		Random = 114,
		Global = 115
		}
	}

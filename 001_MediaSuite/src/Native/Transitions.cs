/*
 * Lays out the transitions' native blocks and fills them in. Every transition struct starts with a
 * CTransition at offset 0, so a pointer to any of them can be passed as CTransition* to zq. Each
 * explicit Size fixes how large a block the caller must supply. Each Module1 constructor works on
 * memory it is handed: InitTransition clears and fills the 40-byte base, the constructor stores
 * its own arguments from offset 40 on, unchecked, and the same pointer comes back. Bytes past the
 * named fields are not written in this file and keep whatever the block held.
 */
using System.Runtime.InteropServices;

/// <summary>
/// What every transition holds: the frame rate, duration, pixel format and size it was made for.
/// Nothing renders a transition; each type keeps what its constructor (Module1) is given.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 40)]
public struct CTransition
{
    /// <summary>
    /// FramesPerSecond and Duration are doubles stored exactly as given; zero or negative values
    /// are not checked.
    /// </summary>
    [FieldOffset(0)] public double FramesPerSecond;
    [FieldOffset(8)] public double Duration;
    /// <summary>
    /// PixelFormat sits at 16 and Width at 20. Height ends at byte 28, so bytes 28 to 39 hold no
    /// field, and InitTransition zeroes them.
    /// </summary>
    [FieldOffset(16)] public AVPixelFormat PixelFormat;
    [FieldOffset(20)] public int Width;
    [FieldOffset(24)] public int Height;
}

/// <summary>
/// 56 bytes. Each bool takes one byte, Horizontal at 40 and Double at 44, so bytes 41 to 43 and 45
/// to 55 hold no field.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 56)]
public struct CAccordianTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public bool Horizontal;
    [FieldOffset(44)] public bool Double;
}

/// <summary>
/// 1096 bytes with only Static named, at 40. aaq writes bytes 0 to 40 and nothing after, so a
/// caller who needs the other 1055 bytes zeroed must clear the block itself.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 1096)]
public struct CBubblesTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public bool Static;
}

/// <summary>
/// CCenterTransition and CDiscoTransition share this layout: 64 bytes, with bools at 40 and 44. aap
/// and aan fill them the same way, so a layout change to one is not carried to the other.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 64)]
public struct CCenterTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public bool Appear;
    [FieldOffset(44)] public bool Rotate;
}

/// <summary>
/// 80 bytes. Left and Crumple sit at 40 and 44, and bytes 45 to 79 hold no field.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 80)]
public struct CCrumpleTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public bool Left;
    [FieldOffset(44)] public bool Crumple;
}

[StructLayout(LayoutKind.Explicit, Size = 64)]
public struct CDiscoTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public bool Appear;
    [FieldOffset(44)] public bool Rotate;
}

/// <summary>
/// 64 bytes, with Vertical at 40 and Open at 44.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 64)]
public struct CDoorTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public bool Vertical;
    [FieldOffset(44)] public bool Open;
}

/// <summary>
/// Mode fills bytes 40 to 43 and Flag is the single byte at 44. Mode is stored raw, with no range
/// check.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 64)]
public struct CFlipPageTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public int Mode;
    [FieldOffset(44)] public bool Flag;
}

/// <summary>
/// 88 bytes. The three turn counts fill bytes 40 to 51, and bytes 52 to 87 hold no field.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 88)]
public struct CFlipTurnTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public int VerticalTurns;
    [FieldOffset(44)] public int HorizontalTurns;
    [FieldOffset(48)] public int SpinTurns;
}

/// <summary>
/// 72 bytes. Two ints at 40 and 44 are followed by the one-byte Flag at 48.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 72)]
public struct CMarblesTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public int MarbleSize;
    [FieldOffset(44)] public int Spacing;
    [FieldOffset(48)] public bool Flag;
}

/// <summary>
/// 72 bytes with only Mode, so bytes 44 to 71 hold no field. This differs in size from the 64-byte
/// single-Mode structs below.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 72)]
public struct CPaintTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public int Mode;
}

/// <summary>
/// Mode, Size and Steps at 40, 44 and 48 match the slant roll layouts, and Roll adds one byte at
/// 52.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 72)]
public struct CPeelTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public int Mode;
    [FieldOffset(44)] public int Size;
    [FieldOffset(48)] public int Steps;
    [FieldOffset(52)] public bool Roll;
}

/// <summary>
/// Funnel, Push, Scratch, Shuffle, SlantWipe, SlideIn, SlideOut and Sprite all share this shape: 64
/// bytes, with one Mode int at 40 and bytes 44 to 63 holding no field.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 64)]
public struct CFunnelTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public int Mode;
}

[StructLayout(LayoutKind.Explicit, Size = 64)]
public struct CPushTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public int Mode;
}

/// <summary>
/// 80 bytes. Amplitude, WaveLength and Waves sit at 40, 44 and 48, and bytes 52 to 79 hold no
/// field.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 80)]
public struct CRippleTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public int Amplitude;
    [FieldOffset(44)] public int WaveLength;
    [FieldOffset(48)] public int Waves;
}

[StructLayout(LayoutKind.Explicit, Size = 64)]
public struct CScratchTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public int Mode;
}

[StructLayout(LayoutKind.Explicit, Size = 64)]
public struct CShuffleTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public int Mode;
}

/// <summary>
/// CSlantRollIn and CSlantRollOutTransition have identical 72-byte layouts, and aab and aaa fill
/// them with identical bodies.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 72)]
public struct CSlantRollIn
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public int Mode;
    [FieldOffset(44)] public int Size;
    [FieldOffset(48)] public int Steps;
}

[StructLayout(LayoutKind.Explicit, Size = 72)]
public struct CSlantRollOutTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public int Mode;
    [FieldOffset(44)] public int Size;
    [FieldOffset(48)] public int Steps;
}

[StructLayout(LayoutKind.Explicit, Size = 64)]
public struct CSlantWipeTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public int Mode;
}

[StructLayout(LayoutKind.Explicit, Size = 64)]
public struct CSlideInTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public int Mode;
}

[StructLayout(LayoutKind.Explicit, Size = 64)]
public struct CSlideOutTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public int Mode;
}

[StructLayout(LayoutKind.Explicit, Size = 64)]
public struct CSpriteTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public int Mode;
}

/// <summary>
/// Out is one byte at 40, so bytes 41 to 43 lie between it and the two position ints at 44 and 48.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 72)]
public struct CSwingTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public bool Out;
    [FieldOffset(44)] public int HorizontalPosition;
    [FieldOffset(48)] public int VerticalPosition;
}

/// <summary>
/// 88 bytes holding one Mode, which leaves 44 bytes after it with no field.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 88)]
public struct CSwirlTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public int Mode;
}

/// <summary>
/// CVenetianBlindsTransition and CWeaveTransition are both 72 bytes, with only Mode at 40.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 72)]
public struct CVenetianBlindsTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public int Mode;
}

[StructLayout(LayoutKind.Explicit, Size = 72)]
public struct CWeaveTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public int Mode;
}

/// <summary>
/// Same shape as the 64-byte single-Mode structs, but the int at 40 is named Direction.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 64)]
public struct CWipeTransition
{
    [FieldOffset(0)] public CTransition Base;
    [FieldOffset(40)] public int Direction;
}

/// <summary>
/// Only the base is named, so bytes 40 to 55 hold no field and aas never writes them.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 56)]
public struct CAlphaBlendTransition
{
    [FieldOffset(0)] public CTransition Base;
}


public static unsafe partial class Module1
{
    /// <summary>
    /// The whole 40-byte base is cleared first, so bytes 28 to 39 and any earlier contents read
    /// zero before the five fields are set. Nothing past offset 40 is touched, so each constructor
    /// must store its own fields.
    /// </summary>
    private static void InitTransition(CTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height)
    {
        *transition = default(CTransition);
        transition->FramesPerSecond = framesPerSecond;
        transition->Duration = duration;
        transition->PixelFormat = pixelFormat;
        transition->Width = width;
        transition->Height = height;
    }

    /// <summary>
    /// Releases a transition before its memory is deleted; the transitions own nothing else.
    /// </summary>
    public static void zq(CTransition* transition)
    {
        *transition = default(CTransition);
    }

    /// <summary>
    /// Every constructor follows this pattern: fill the base, store the arguments, and return the
    /// pointer it was handed. The block stays the caller's, to pass to zq and then free.
    /// </summary>
    public static CAccordianTransition* aar(CAccordianTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, bool horizontal, bool isDouble)
    {
        // &transition->Base is the same address as transition, since Base is at offset 0. The base
        // and the fields after it cover separate bytes, so either order of these steps gives the
        // same block.
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Horizontal = horizontal;
        transition->Double = isDouble;
        return transition;
    }

    public static CBubblesTransition* aaq(CBubblesTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, bool isStatic)
    {
        // Only the base and the byte at 40 are written, so the rest of this large block keeps what
        // the caller's memory held.
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Static = isStatic;
        return transition;
    }

    public static CCenterTransition* aap(CCenterTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, bool appear, bool rotate)
    {
        // Appear and Rotate are copied as given into the bytes at 40 and 44.
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Appear = appear;
        transition->Rotate = rotate;
        return transition;
    }

    public static CCrumpleTransition* aao(CCrumpleTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, bool left, bool crumple)
    {
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Left = left;
        transition->Crumple = crumple;
        return transition;
    }

    public static CDiscoTransition* aan(CDiscoTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, bool appear, bool rotate)
    {
        // This body matches aap's line for line because the two layouts match.
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Appear = appear;
        transition->Rotate = rotate;
        return transition;
    }

    public static CDoorTransition* aam(CDoorTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, bool vertical, bool open)
    {
        // Vertical and Open are copied unchanged into bytes 40 and 44.
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Vertical = vertical;
        transition->Open = open;
        return transition;
    }

    public static CFlipPageTransition* aal(CFlipPageTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, int mode, bool flag)
    {
        // mode is stored with no range check, so any int, negative included, lands at 40.
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Mode = mode;
        transition->Flag = flag;
        return transition;
    }

    public static CFlipTurnTransition* aak(CFlipTurnTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, int verticalTurns, int horizontalTurns, int spinTurns)
    {
        // Example: turns of 1, 2 and 0 land at offsets 40, 44 and 48. Negative counts are kept as
        // given.
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->VerticalTurns = verticalTurns;
        transition->HorizontalTurns = horizontalTurns;
        transition->SpinTurns = spinTurns;
        return transition;
    }

    public static CMarblesTransition* aaj(CMarblesTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, int marbleSize, int spacing, bool flag)
    {
        // marbleSize and spacing go to 40 and 44, and flag to the byte at 48.
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->MarbleSize = marbleSize;
        transition->Spacing = spacing;
        transition->Flag = flag;
        return transition;
    }

    public static CPaintTransition* aai(CPaintTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, int mode)
    {
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Mode = mode;
        return transition;
    }

    public static CPeelTransition* aah(CPeelTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, int mode, int size, int steps, bool roll)
    {
        // Four stores: three ints at 40 to 51 and Roll at 52. The remaining bytes up to 72 are
        // left alone.
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Mode = mode;
        transition->Size = size;
        transition->Steps = steps;
        transition->Roll = roll;
        return transition;
    }

    public static CFunnelTransition* aag(CFunnelTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, int mode)
    {
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Mode = mode;
        return transition;
    }

    public static CPushTransition* aaf(CPushTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, int mode)
    {
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Mode = mode;
        return transition;
    }

    public static CRippleTransition* aae(CRippleTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, int amplitude, int waveLength, int waves)
    {
        // Amplitude, WaveLength and Waves are copied as given; zero or negative values are not
        // checked.
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Amplitude = amplitude;
        transition->WaveLength = waveLength;
        transition->Waves = waves;
        return transition;
    }

    public static CScratchTransition* aad(CScratchTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, int mode)
    {
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Mode = mode;
        return transition;
    }

    public static CShuffleTransition* aac(CShuffleTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, int mode)
    {
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Mode = mode;
        return transition;
    }

    public static CSlantRollIn* aab(CSlantRollIn* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, int mode, int size, int steps)
    {
        // Same three stores as aaa on the same layout, so both give byte-identical blocks for the
        // same arguments.
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Mode = mode;
        transition->Size = size;
        transition->Steps = steps;
        return transition;
    }

    public static CSlantRollOutTransition* aaa(CSlantRollOutTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, int mode, int size, int steps)
    {
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Mode = mode;
        transition->Size = size;
        transition->Steps = steps;
        return transition;
    }

    public static CSlantWipeTransition* zz(CSlantWipeTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, int mode)
    {
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Mode = mode;
        return transition;
    }

    public static CSlideInTransition* zy(CSlideInTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, int mode)
    {
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Mode = mode;
        return transition;
    }

    public static CSlideOutTransition* zx(CSlideOutTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, int mode)
    {
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Mode = mode;
        return transition;
    }

    public static CSpriteTransition* zw(CSpriteTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, int mode)
    {
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Mode = mode;
        return transition;
    }

    public static CSwingTransition* zv(CSwingTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, bool swingOut, int horizontalPosition, int verticalPosition)
    {
        // The swingOut argument fills Out at 40, and the two positions go to 44 and 48.
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Out = swingOut;
        transition->HorizontalPosition = horizontalPosition;
        transition->VerticalPosition = verticalPosition;
        return transition;
    }

    public static CSwirlTransition* zu(CSwirlTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, int mode)
    {
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Mode = mode;
        return transition;
    }

    public static CVenetianBlindsTransition* zt(CVenetianBlindsTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, int mode)
    {
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Mode = mode;
        return transition;
    }

    public static CWeaveTransition* zs(CWeaveTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, int mode)
    {
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Mode = mode;
        return transition;
    }

    public static CWipeTransition* zr(CWipeTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height, int direction)
    {
        // direction is kept as passed, and no value is checked.
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        transition->Direction = direction;
        return transition;
    }

    public static CAlphaBlendTransition* aas(CAlphaBlendTransition* transition, double framesPerSecond, double duration, AVPixelFormat pixelFormat, int width, int height)
    {
        // Only the base is filled; the 16 bytes after it keep the caller's contents.
        InitTransition(&transition->Base, framesPerSecond, duration, pixelFormat, width, height);
        return transition;
    }
}

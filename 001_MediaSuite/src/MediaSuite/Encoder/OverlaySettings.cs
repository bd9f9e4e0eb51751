/*
 * Holds the placement, timing, blending and animation choices for one overlay, plus optional
 * DecoderSettings for the overlay's own source, with defaults set by the constructor.
 */
using System.Text;

namespace MediaSuite.Encoder
{
    public class OverlaySettings
    {
        public OverlaySettings()
        {
            // OverlayPosition is a field of struct type Point, so its X and Y can be assigned in
            // place. The defaults are position and start time -1, alpha 255 and no animations,
            // while AnimOutStartTime and AnimOutDuration stay 0.
            OverlayPosition.X = -1;
            OverlayPosition.Y = -1;
            StartTime = -1;
            ProcessBeforeEffects = true;
            OverwriteBackgroundAlpha = true;
            AnimationIn = ManagedOverlayAnimationIn.AnimIn_None;
            AnimationOut = ManagedOverlayAnimationOut.AnimOut_None;
            OverlayManagedDecoderSettings = null;
            Alpha = 255;
            AnimInDuration = 0.0;
        }
        public ManagedOverlayAnimationIn AnimationIn;
        public double AnimInDuration;
        public double AnimOutStartTime;
        public double AnimOutDuration;
        public System.Windows.Point OverlayPosition;
        public double StartTime;
        public bool ProcessBeforeEffects;
        public bool OverwriteBackgroundAlpha;
        public ManagedOverlayAnimationOut AnimationOut;
        public int Alpha;

        public DecoderSettings OverlayManagedDecoderSettings;
    }
}

// Stand-in for the lighting engine's contract types that the lighting-editor canvases
// (Taurus, Charlotte7) are handed or call. There is no lighting engine here:
// LightingsHub answers every frame request with an empty frame, which the canvases paint blank.
using System.Collections.Generic;
using System.Threading.Tasks;
using Contract.LightingEffects;

namespace Contract.LightingEffects
{
    /// <summary>One LED colour as the lighting engine sends it.</summary>
    public struct LedColor
    {
        public byte Alpha { get; set; }
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }

        /// <summary>Black counts as "no colour".</summary>
        public bool IsBlank
        {
            get { return Red == 0 && Green == 0 && Blue == 0; }
        }
    }
}

namespace Contract.Common
{
    public class Device
    {
        public uint Product_ID { get; set; }
    }

    public class DeviceCell
    {
        public int Row { get; set; }
        public int Col { get; set; }
    }

    public class EffectRegion
    {
        public IList<LedColor> Colors { get; set; } = new List<LedColor>();
        public bool RandomColor { get; set; }
    }

    public enum EffectType
    {
        Constant,
        Reactive,
        Wave,
        STATIC,
        RANDOM_COLOR_PULSE,
        CUSTOM,
        BREATHING
    }
}

namespace Contract.LightingEffectsLib
{
    using Contract.Common;

    public class FramePixel
    {
        public LedColor Color { get; set; }
        public int Row { get; set; }
        public int Col { get; set; }
    }

    /// <summary>Client of the lighting engine. With no engine, every frame is empty.</summary>
    public class LightingsHub
    {
        private static readonly LightingsHub instance = new LightingsHub();

        public static LightingsHub Instance()
        {
            return instance;
        }

        public Task<List<FramePixel>> GetFrame(Device device)
        {
            return Task.FromResult(new List<FramePixel>());
        }
    }
}

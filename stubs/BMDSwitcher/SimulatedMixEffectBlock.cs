// Stand-in for the switcher device's mix effect block and its upstream key (chroma, advanced chroma,
// fly, pattern and DVE parameters at once): keeps every value it is set to and gives it back.
using System;
using System.Collections.Generic;

namespace BMDSwitcherAPI
{
    public class SimulatedMixEffectBlock : IBMDSwitcherMixEffectBlock, IBMDSwitcherTransitionParameters
    {
        public long ProgramInput, PreviewInput;
        public _BMDSwitcherTransitionSelection NextTransitionSelection = _BMDSwitcherTransitionSelection.bmdSwitcherTransitionSelectionBackground;
        public readonly SimulatedKey Key;

        public SimulatedMixEffectBlock(List<SimulatedInput> inputs)
        {
            Key = new SimulatedKey(inputs);
        }

        public void GetProgramInput(out long value)
        {
            value = ProgramInput;
        }

        public void SetProgramInput(long value)
        {
            ProgramInput = value;
        }

        public void SetPreviewInput(long value)
        {
            PreviewInput = value;
        }

        // The transition is done at once: what the next transition selects goes to its other state.
        public void PerformAutoTransition()
        {
            if ((NextTransitionSelection & _BMDSwitcherTransitionSelection.bmdSwitcherTransitionSelectionBackground) != 0)
            {
                long program = ProgramInput;
                ProgramInput = PreviewInput;
                PreviewInput = program;
            }
            if ((NextTransitionSelection & _BMDSwitcherTransitionSelection.bmdSwitcherTransitionSelectionKey1) != 0)
                Key.OnAir = Key.OnAir != 0 ? 0 : 1;
        }

        public void CreateIterator(ref Guid iid, out IntPtr ppv)
        {
            if (iid == typeof(IBMDSwitcherKeyIterator).GUID)
                ppv = SimulatedIterator.Over(new[] { Key });
            else
                ppv = SimulatedIterator.NoInterface();
        }

        public void SetNextTransitionSelection(_BMDSwitcherTransitionSelection selection)
        {
            NextTransitionSelection = selection;
        }
    }

    public class SimulatedKey : IBMDSwitcherKey, IBMDSwitcherKeyChromaParameters, IBMDSwitcherKeyAdvancedChromaParameters, IBMDSwitcherKeyFlyParameters, IBMDSwitcherKeyPatternParameters, IBMDSwitcherKeyDVEParameters
    {
        private readonly List<SimulatedInput> inputs;

        public _BMDSwitcherKeyType Type = _BMDSwitcherKeyType.bmdSwitcherKeyTypeLuma;
        public long InputFill;
        public int OnAir, Masked;
        // Mask edges in the key's coordinates: the full picture is -16 to 16 across, 9 to -9 down.
        public double MaskTop = 9, MaskBottom = -9, MaskLeft = -16, MaskRight = 16;

        public double ForegroundLevel, BackgroundLevel, KeyEdge, Saturation = 1;
        public int SamplingModeEnabled;
        public double CursorXPosition, CursorYPosition, CursorSize;
        public double SampledY = 0.5, SampledCb = 0.5, SampledCr = 0.5;

        public int Fly, CanFly = 1;
        public double SizeX = 1, SizeY = 1, PositionX, PositionY;

        public _BMDSwitcherPatternStyle Pattern = _BMDSwitcherPatternStyle.bmdSwitcherPatternStyleLeftToRightBar;
        public double PatternSize, Symmetry, Softness, HorizontalOffset, VerticalOffset;

        public double BorderWidthIn, BorderWidthOut;

        public SimulatedKey(List<SimulatedInput> inputs)
        {
            this.inputs = inputs;
        }

        public void SetType(_BMDSwitcherKeyType type)
        {
            Type = type;
        }

        public void SetInputFill(long inputId)
        {
            InputFill = inputId;
        }

        public void GetOnAir(out int onAir)
        {
            onAir = OnAir;
        }

        public void SetOnAir(int onAir)
        {
            OnAir = onAir;
        }

        public void SetMasked(int masked)
        {
            Masked = masked;
        }

        public void SetMaskTop(double top)
        {
            MaskTop = top;
        }

        public void SetMaskBottom(double bottom)
        {
            MaskBottom = bottom;
        }

        public void SetMaskLeft(double left)
        {
            MaskLeft = left;
        }

        public void SetMaskRight(double right)
        {
            MaskRight = right;
        }

        public void ResetMask()
        {
            MaskTop = 9;
            MaskBottom = -9;
            MaskLeft = -16;
            MaskRight = 16;
        }

        public void GetForegroundLevel(out double level)
        {
            level = ForegroundLevel;
        }

        public void SetForegroundLevel(double level)
        {
            ForegroundLevel = level;
        }

        public void GetBackgroundLevel(out double level)
        {
            level = BackgroundLevel;
        }

        public void SetBackgroundLevel(double level)
        {
            BackgroundLevel = level;
        }

        public void GetKeyEdge(out double keyEdge)
        {
            keyEdge = KeyEdge;
        }

        public void SetKeyEdge(double keyEdge)
        {
            KeyEdge = keyEdge;
        }

        public void SetSaturation(double saturation)
        {
            Saturation = saturation;
        }

        public void GetSamplingModeEnabled(out int enabled)
        {
            enabled = SamplingModeEnabled;
        }

        public void SetSamplingModeEnabled(int enabled)
        {
            SamplingModeEnabled = enabled;
            Sample();
        }

        public void SetCursorXPosition(double xPosition)
        {
            CursorXPosition = xPosition;
            Sample();
        }

        public void SetCursorYPosition(double yPosition)
        {
            CursorYPosition = yPosition;
            Sample();
        }

        public void SetCursorSize(double size)
        {
            CursorSize = size;
            Sample();
        }

        // In sampling mode the key takes the colour under the cursor from its fill input's picture,
        // which is one colour all over.
        private void Sample()
        {
            if (SamplingModeEnabled == 0)
                return;
            SimulatedInput fill = inputs.Find(i => i.Id == InputFill);
            if (fill != null)
                SetSampledColor(fill.PictureY, fill.PictureCb, fill.PictureCr);
        }

        public void GetSampledColor(out double y, out double cb, out double cr)
        {
            y = SampledY;
            cb = SampledCb;
            cr = SampledCr;
        }

        public void SetSampledColor(double y, double cb, double cr)
        {
            SampledY = y;
            SampledCb = cb;
            SampledCr = cr;
        }

        public void GetFly(out int enabled)
        {
            enabled = Fly;
        }

        public void SetFly(int enabled)
        {
            Fly = enabled;
        }

        public void GetCanFly(out int canFly)
        {
            canFly = CanFly;
        }

        public void GetSizeX(out double multiplierX)
        {
            multiplierX = SizeX;
        }

        public void SetSizeX(double multiplierX)
        {
            SizeX = multiplierX;
        }

        public void GetSizeY(out double multiplierY)
        {
            multiplierY = SizeY;
        }

        public void SetSizeY(double multiplierY)
        {
            SizeY = multiplierY;
        }

        public void GetPositionX(out double offsetX)
        {
            offsetX = PositionX;
        }

        public void SetPositionX(double offsetX)
        {
            PositionX = offsetX;
        }

        public void GetPositionY(out double offsetY)
        {
            offsetY = PositionY;
        }

        public void SetPositionY(double offsetY)
        {
            PositionY = offsetY;
        }

        public void GetPattern(out _BMDSwitcherPatternStyle pattern)
        {
            pattern = Pattern;
        }

        public void SetPattern(_BMDSwitcherPatternStyle pattern)
        {
            Pattern = pattern;
        }

        public void SetSize(double size)
        {
            PatternSize = size;
        }

        public void SetSymmetry(double symmetry)
        {
            Symmetry = symmetry;
        }

        public void SetSoftness(double softness)
        {
            Softness = softness;
        }

        public void SetHorizontalOffset(double hOffset)
        {
            HorizontalOffset = hOffset;
        }

        public void SetVerticalOffset(double vOffset)
        {
            VerticalOffset = vOffset;
        }

        public void SetBorderWidthIn(double widthIn)
        {
            BorderWidthIn = widthIn;
        }

        public void SetBorderWidthOut(double widthOut)
        {
            BorderWidthOut = widthOut;
        }
    }
}

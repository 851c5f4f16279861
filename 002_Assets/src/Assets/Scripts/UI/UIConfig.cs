/*
 * Holds the UI palette as static Color fields in UIColor, many of them aliases of others. It also
 * has helpers that apply an orange or blue palette to a button ColorBlock and blend an efficiency
 * colour from red to green. Everything is static, so the MonoBehaviour itself holds no state.
 */
using UnityEngine;

public class UIConfig : MonoBehaviour
{
    /// <summary>
    /// Aliases must be declared after their source, because static initialisers run in textual
    /// order and a field read before it is set yields default(Color), all zeros. Color is a struct,
    /// so each alias is a copy taken once, and reassigning the source later does not update the
    /// alias.
    /// </summary>
    public struct UIColor
    {
        public static Color White = Color.white;
        public static Color WhiteGray = new Color(0.8823529f, 0.8823529f, 0.8823529f, 1f);
        /// <summary>
        /// Same value as WhiteGray, but a separate field.
        /// </summary>
        public static Color GrayLight = new Color(0.8823529f, 0.8823529f, 0.8823529f, 1f);
        public static Color Gray = new Color(0.3647059f, 0.3882353f, 0.4352941f, 1f);
        /// <summary>
        /// Three-argument constructors set alpha to 1.
        /// </summary>
        public static Color GrayDark = new Color(0.2549019607843137f, 0.2823529411764706f, 0.3450980392156863f);
        public static Color GrayShadow = new Color(0.1843137254901961f, 0.2117647058823529f, 0.2745098039215686f);
        public static Color DisabledGrey = new Color(0.49411764705882355f, 0.49411764705882355f, 0.49411764705882355f);

        public static Color BlueHighlight = new Color(0.49411764705882355f, 0.6941176470588235f, 0.9098039215686274f);
        public static Color Blue = new Color(0.38039215686274508f, 0.5411764705882353f, 0.7137254901960784f);
        public static Color BlueDeep = new Color(0.1764705882352941f, 0.28627450980392155f, 0.44313725490196076f);
        public static Color BlueShadow = new Color(0.09019607843137255f, 0.18039215686274512f, 0.30196078431372547f);
        public static Color Dark = new Color(0.06666666666666667f, 0.09411764705882353f, 0.12549019607843137f);
        public static Color Darker = new Color(0.03529411764705882f, 0.047058823529411764f, 0.06666666666666667f);

        public static Color OrangeFlash = new Color(1f, 0.9215686274509803f, 0.7529411764705882f);
        public static Color OrangeHighlight = new Color(0.9921568627450981f, 0.8235294117647058f, 0.4156862745098039f);
        public static Color Orange = new Color(0.9254901960784314f, 0.6470588235294118f, 0.043137254901960784f);
        public static Color OrangeDeep = new Color(0.7843137254901961f, 0.5019607843137255f, 0.0784313725490196f);
        public static Color OrangeShadow = new Color(0.6627450980392157f, 0.3333333333333333f, 0.050980392156862744f);
        public static Color OrangeDark = new Color(0.5921568627450980f, 0.2784313725490196f, 0.047058823529411764f);

        /// <summary>
        /// All four channels are zero, including alpha.
        /// </summary>
        public static Color Transparent = new Color(0f, 0f, 0f, 0f);

        public static Color DarkRed = new Color(0.8156862745098039f, 0.26666666666666666f, 0.26666666666666666f);
        public static Color EfficiencyMin = DarkRed;
        public static Color EfficiencyMax = new Color(0.26666666666666666f, 0.8156862745098039f, 0.26666666666666666f);
        /// <summary>
        /// Five entries, indexed 0 to 4. Only the first sets alpha explicitly; the rest default it
        /// to 1.
        /// </summary>
        public static Color[] RarityColors =
        {
            new Color(0.6078431372549f, 0.6078431372549f, 0.6078431372549f, 1f),
            new Color(0.313725490196078f, 0.666666666666667f, 0.235294117647059f),
            new Color(0.352941176470588f, 0.666666666666667f, 1f),
            new Color(0.666666666666667f, 0.1764705882352941f, 0.921568627450980f),
            new Color(0.992156862745098f, 0.823529411764706f, 0.415686274509804f),
        };

        public static Color Green = new Color(0.4823529f, 0.8352941f, 0f);

        public static Color LightGray = WhiteGray;
        public static Color DarkGray = GrayDark;
        public static Color Purple = new Color(0.3764705882352941f, 0.054901960784313725f, 0.6196078431372549f);
        /// <summary>
        /// Same value as DarkRed, but a separate field, so changing one does not change the other.
        /// </summary>
        public static Color RedIncomplete = new Color(0.8156862745098039f, 0.26666666666666666f, 0.26666666666666666f);
        public static Color GreenComplete = new Color(0.27843137254901962f, 0.5215686274509804f, 0.23529411764705882f);
        public static Color Fail = new Color(0.7764705882352941f, 0.23529411764705882f, 0.10980392156862745f);
        public static Color Success = new Color(0.6666666666666666f, 0.8078431372549019f, 0.9607843137254902f);

        public static Color Discovered = new Color(0.37647058823529411f, 0.6039215686274509f, 0.8509803921568627f);
        public static Color Locked = new Color(0.44313725490196076f, 0.47450980392156861f, 0.6392156862745098f);

        public static Color TiredPink = new Color(0.796078431372549f, 0.44313725490196081f, 0.396078431372549f);

        public static Color HighlightBlue = BlueHighlight;
        public static Color DefaultBlue = Blue;
        public static Color HeaderBlue = BlueDeep;

        public static Color ShadowBlue01 = BlueShadow;
        public static Color ShadowBlue02 = Dark;

        public static Color DisabledText = Gray;

        public static Color HighlightGray = LightGray;
        public static Color DefaultGray = DarkGray;

        public static Color ShadowGray = Dark;
        public static Color BtnOrange = Orange;

        public static Color HighlightOrange = OrangeHighlight;
        public static Color DefaultOrange = Orange;
        public static Color ShadowOrange01 = OrangeDeep;
        public static Color ShadowOrange02 = OrangeShadow;

        public static Color HighlightYellow = OrangeFlash;
        public static Color PressedYellow = new Color(0.9647058823529411f, 0.9019607843137254f, 0.10196078431372549f);
        public static Color ShadowYellow = new Color(0.8705882352941177f, 0.8196078431372549f, 0.16862745098039216f);



        /// <summary>
        /// Pairs with BattleShieldBase below: same RGB with alpha 0.
        /// </summary>
        public static Color BattleShieldClear = new Color(0.49411764705882355f, 0.9098039215686274f, 0.5372549019607843f,
            0f);

        /// <summary>
        /// Pairs with BattleHullBase below: same RGB with alpha 0.
        /// </summary>
        public static Color BattleHullClear = new Color(0.8823529411764706f, 0.8823529411764706f, 0.8823529411764706f,
            0f);

        public static Color BattleHullBase = new Color(0.8823529411764706f, 0.8823529411764706f, 0.8823529411764706f);

        public static Color BattleShieldBase =
            new Color(0.49411764705882355f, 0.9098039215686274f, 0.5372549019607843f);

        public static Color BattleOtherBase = BlueHighlight;

        public static Color ShipAttack = DarkRed;
        public static Color ShipAccuracy = Orange;
        public static Color ShipEvasion = BlueHighlight;

        /// <summary>
        /// ColorBlock is a struct passed by value, so the caller must use the returned copy; the
        /// argument itself is not changed. Fields not set here, such as colorMultiplier, keep the
        /// caller's values.
        /// </summary>
        public static UnityEngine.UI.ColorBlock SetColorBlockToPrimaryButton(UnityEngine.UI.ColorBlock cb)
        {
            cb.normalColor = BtnOrange;
            cb.highlightedColor = OrangeDeep;
            cb.pressedColor = OrangeHighlight;
            cb.disabledColor = DisabledGrey;
            return cb;
        }

        /// <summary>
        /// Same pattern as the primary button, but the normal and highlighted colours are blue; the
        /// pressed and disabled colours match the primary button.
        /// </summary>
        public static UnityEngine.UI.ColorBlock SetColorBlockToSecondaryButton(UnityEngine.UI.ColorBlock cb)
        {
            cb.normalColor = Blue;
            cb.highlightedColor = BlueDeep;
            cb.pressedColor = OrangeHighlight;
            cb.disabledColor = DisabledGrey;
            return cb;
        }
    }

    /// <summary>
    /// Color.Lerp clamps value to 0..1, so 0 or less gives EfficiencyMin, 1 or more gives
    /// EfficiencyMax, and 0.5 gives the midpoint of each channel.
    /// </summary>
    public static Color EfficiencyForValue(float value)
    {
        return Color.Lerp(UIColor.EfficiencyMin, UIColor.EfficiencyMax, value);
    }
}

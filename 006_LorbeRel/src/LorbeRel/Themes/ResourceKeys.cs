/*
 * Gives C# code one set of string keys for theme resources, so a brush, color or style is fetched
 * through a named constant instead of a repeated literal. Base keys in the brush, color and style
 * sections each hold a string equal to their own name. The control-specific keys from the Toolbar
 * section on are assigned one of those base constants, so they carry the same string and resolve
 * to the same resource. Every member is a const, so its value is copied into each compiled caller;
 * a change here reaches another assembly only after that assembly is rebuilt.
 */
using System.Collections.Generic;

namespace TordeNia.Widget.Themes
{
    /// <summary>
    /// This class specifies the codeBehind resource keys for resources in Themes/TordeNia.Theme.Resources.xaml
    /// </summary>
    public static class ResourceKeys
    {
        /** BRUSHES **/
        public const string NeutralWhiteBrush = "NeutralWhiteBrush";
        /// <summary>
        /// NeutralBlackBrush and every base brush key below hold exactly their own name. A resource
        /// lookup by key matches only on equal strings, so editing the text breaks every lookup
        /// that uses it, even if the constant's name is unchanged.
        /// </summary>
        public const string NeutralBlackBrush = "NeutralBlackBrush";

        /// <summary>
        /// The Neutral scale runs from 100 to 900 in steps of 100, and many aliases below share one
        /// step. Neutral400Brush alone backs InputBorderBrush, Panel2BorderBrush,
        /// ControlBorder1Brush, Separator2Background and the static and disabled radio button keys,
        /// among others.
        /// </summary>
        public const string Neutral100Brush = "Neutral100Brush";
        public const string Neutral200Brush = "Neutral200Brush";
        public const string Neutral300Brush = "Neutral300Brush";
        public const string Neutral400Brush = "Neutral400Brush";
        public const string Neutral500Brush = "Neutral500Brush";
        public const string Neutral600Brush = "Neutral600Brush";
        public const string Neutral700Brush = "Neutral700Brush";
        public const string Neutral800Brush = "Neutral800Brush";
        public const string Neutral900Brush = "Neutral900Brush";

        /// <summary>
        /// The Primary scale declares no 100 or 200 step; it goes from Primary50Brush straight to
        /// Primary300Brush. An alias that names an undeclared step will not compile.
        /// </summary>
        public const string Primary50Brush = "Primary50Brush";
        public const string Primary300Brush = "Primary300Brush";
        public const string Primary400Brush = "Primary400Brush";
        public const string Primary500Brush = "Primary500Brush";
        public const string Primary600Brush = "Primary600Brush";
        public const string Primary700Brush = "Primary700Brush";
        public const string Primary800Brush = "Primary800Brush";
        public const string Primary900Brush = "Primary900Brush";

        /// <summary>
        /// TertiaryBrandBrush backs the toolbar button fill and border, and the toggle button's
        /// mouse-over fill and checked background. TertiarySurfaceBrush backs only
        /// WindowBackground4.
        /// </summary>
        public const string TertiaryBrandBrush = "TertiaryBrandBrush";
        public const string TertiarySurfaceBrush = "TertiarySurfaceBrush";

        /// <summary>
        /// The Danger keys back the error input border, the error text keys, the Button6 and
        /// Button9 colours, GlyphButtonForeground and InboxIndicatorBrush.
        /// </summary>
        public const string Danger700Brush = "Danger700Brush";
        public const string Danger800Brush = "Danger800Brush";
        public const string Danger900Brush = "Danger900Brush";

        /// <summary>
        /// Success600Brush backs both the checked radio button's background and border and the
        /// banner icon. Success700Brush backs only SuccessCheckFill, and Success800Brush backs only
        /// Icon4Foreground.
        /// </summary>
        public const string Success50Brush = "Success50Brush";
        public const string Success500Brush = "Success500Brush";
        public const string Success600Brush = "Success600Brush";
        public const string Success700Brush = "Success700Brush";
        public const string Success800Brush = "Success800Brush";

        /// <summary>
        /// Warning900Brush is declared before Warning600Brush; declaration order in a class of
        /// constants has no effect on their values.
        /// </summary>
        public const string WarningBrush = "WarningBrush";
        public const string Warning1Brush = "Warning1Brush";
        public const string Warning900Brush = "Warning900Brush";
        public const string Warning600Brush = "Warning600Brush";

        /// <summary>
        /// ErrorBrush is a key separate from the Danger scale. Only ErrorBackground maps to it,
        /// while error text and input borders map to Danger keys.
        /// </summary>
        public const string ErrorBrush = "ErrorBrush";

        /// <summary>
        /// TertiaryHyperLink1Brush backs ToolBarMenuIcon2Brush, and SeaMistBrush backs
        /// BannerBackgroundBrush.
        /// </summary>
        public const string TertiaryHyperLinkBrush = "TertiaryHyperLinkBrush";
        public const string TertiaryHyperLink1Brush = "TertiaryHyperLink1Brush";
        public const string SeaMistBrush = "SeaMistBrush";

        /// <summary>
        /// BlueIconBrush backs Icon7Foreground only.
        /// </summary>
        public const string BlueIconBrush = "BlueIconBrush";

        public const string OverlayBrush = "OverlayBrush";

        /** COLORS **/
        public const string Primary500Color = "Primary500Color";
        /// <summary>
        /// Color keys are separate from the brush keys with the same scale step. "Primary500Color"
        /// and "Primary500Brush" are different strings, so a lookup for one never returns the
        /// other.
        /// </summary>
        public const string Neutral500Color = "Neutral500Color";

        public const string Neutral300Color = "Neutral300Color";

        // Mapped brushes
        /** STYLES **/
        /** Header **/
        public const string Header2MediumStyle = "Header2MediumStyle";
        /// <summary>
        /// Style keys from here down to the Toolbar section are self-named strings that no alias
        /// refers to, so each is looked up only under its own name.
        /// </summary>
        public const string Header2BoldStyle = "Header2BoldStyle";
        public const string Header3MediumStyle = "Header3MediumStyle";

        /** Paragraph **/
        public const string Paragraph10Style = "Paragraph10Style";

        /// <summary>
        /// Paragraph keys are grouped by the number in their name, with Bold, Medium and Normal
        /// variants beside it. The 18 variants are split: Paragraph18MediumStyle sits apart,
        /// further down.
        /// </summary>
        public const string Paragraph12Style = "Paragraph12Style";
        public const string Paragraph12BoldStyle = "Paragraph12BoldStyle";

        public const string Paragraph14Style = "Paragraph14Style";

        public const string Paragraph18Style = "Paragraph18Style";
        public const string Paragraph18BoldStyle = "Paragraph18BoldStyle";

        public const string Paragraph16MediumStyle = "Paragraph16MediumStyle";
        public const string Paragraph16Style = "Paragraph16Style";
        public const string Paragraph16NormalStyle = "Paragraph16NormalStyle";
        public const string Paragraph16Normal1Style = "Paragraph16Normal1Style";
        public const string Paragraph16BoldStyle = "Paragraph16BoldStyle";

        public const string Paragraph18MediumStyle = "Paragraph18MediumStyle";
        public const string Paragraph24MediumStyle = "Paragraph24MediumStyle";

        /// <summary>
        /// The TextBox paragraph variants are distinct keys from the Paragraph14Style and
        /// Paragraph16Style keys above, so each resolves to its own resource.
        /// </summary>
        public const string Paragraph14TextBoxStyle = "Paragraph14TextBoxStyle";
        public const string Paragraph16TextBoxStyle = "Paragraph16TextBoxStyle";

        /** Toolbar **/
        public const string ToolbarButtonBackground = NeutralWhiteBrush;
        /// <summary>
        /// These toolbar keys are aliases. ToolbarButtonBackground resolves to "NeutralWhiteBrush",
        /// and the fill, mouse-over fill and border resolve to TertiaryBrandBrush, Primary500Brush
        /// and TertiaryBrandBrush.
        /// </summary>
        public const string ToolbarButtonFill = TertiaryBrandBrush;
        public const string ToolbarButtonMouseOverFill = Primary500Brush;
        public const string ToolbarButtonBoderBrush = TertiaryBrandBrush;

        public const string ToolbarToggleButtonBackground = NeutralWhiteBrush;
        /// <summary>
        /// The toggle button swaps the plain button's pair: its fill is Primary500Brush and its
        /// mouse-over fill is TertiaryBrandBrush. This is the reverse of ToolbarButtonFill and
        /// ToolbarButtonMouseOverFill.
        /// </summary>
        public const string ToolbarToggleButtonFill = Primary500Brush;
        public const string ToolbarToggleButtonMouseOverFill = TertiaryBrandBrush;
        /// <summary>
        /// When checked, the toggle button is TertiaryBrandBrush behind a NeutralWhiteBrush fill.
        /// </summary>
        public const string ToolbarToggleButtonCheckedBackground = TertiaryBrandBrush;
        public const string ToolbarToggleButtonCheckedFill = NeutralWhiteBrush;
        public const string ToolbarToggleButtonCheckedMouseOverStroke = Primary500Brush;
        public const string ToolbarToggleButtonBoderBrush = Neutral200Brush;

        public const string ToolbarGripForeground = NeutralWhiteBrush;
        public const string ToolbarBackground = Primary800Brush;

        public const string ToolbarSeparatorBrush = Neutral200Brush;

        /// <summary>
        /// ToolbarMenuSelectedBrush holds its own name rather than a base key, so it resolves only
        /// to a resource declared under that exact string.
        /// </summary>
        public const string ToolbarMenuSelectedBrush = "ToolbarMenuSelectedBrush";
        public const string ToolBarMenuIcon1Brush = Neutral800Brush;
        public const string ToolBarMenuIcon2Brush = TertiaryHyperLink1Brush;

        /// <summary>
        /// InboxIndicatorBrush resolves to "Danger900Brush", the same string as ErrorTextForeground
        /// and ErrorTextBlock2Brush.
        /// </summary>
        public const string InboxIndicatorBrush = Danger900Brush;

        /** Window **/
        public const string WindowTitleBarBackground = Primary500Brush;
        /// <summary>
        /// The four WindowBackground keys each pick a different base brush, and so do the five
        /// separator keys, so changing one base brush affects only one key in each group.
        /// </summary>
        public const string TalnovikLogoForeground = TertiaryBrandBrush;
        public const string WindowTitleBarButtonFill = NeutralWhiteBrush;
        public const string WindowBorderBrush = Neutral300Brush;
        public const string WindowBackground = NeutralWhiteBrush;
        public const string WindowBackground2 = Neutral100Brush;
        public const string WindowBackground3 = Primary50Brush;
        public const string WindowBackground4 = TertiarySurfaceBrush;
        public const string WindowSeparator1Background = Neutral200Brush;
        public const string WindowSeparator2Background = Neutral400Brush;
        public const string WindowSeparator3Background = Neutral100Brush;
        public const string WindowSeparator4Background = Neutral300Brush;
        public const string WindowSeparator5Background = Neutral500Brush;
        /// <summary>
        /// WindowShadowColor and WhiteColor hold their own names. Unlike the aliases around them,
        /// they resolve to resources declared under those names, not to a base key above.
        /// </summary>
        public const string WindowShadowColor = "WindowShadowColor";
        public const string WhiteColor = "WhiteColor";

        /** SlimWindow **/
        public const string SlimWindowTitleBarBackground = NeutralWhiteBrush;
        /// <summary>
        /// The slim window inverts the standard title bar: a NeutralWhiteBrush background with
        /// Neutral600Brush buttons, where WindowTitleBarBackground is Primary500Brush with
        /// NeutralWhiteBrush buttons.
        /// </summary>
        public const string SlimWindowTitleBarButtonFill = Neutral600Brush;

        /** Image Viewer **/
        public const string ImageViewerWindowTitleBarButtonFill = Neutral800Brush;
        /// <summary>
        /// The image viewer uses the highest neutral step, Neutral900Brush, for the window body, a
        /// NeutralWhiteBrush title bar and Neutral800Brush buttons.
        /// </summary>
        public const string ImageViewerWindowBackground = Neutral900Brush;
        public const string ImageViewerTitleBarBackground = NeutralWhiteBrush;

        /** Button **/
        public const string Button1Background = Primary500Brush;
        /// <summary>
        /// Button1 and Button2 map to identical base keys: Primary500Brush, NeutralWhiteBrush,
        /// Primary700Brush and Neutral700Brush. They remain separate constants, so re-pointing one
        /// set leaves the other unchanged.
        /// </summary>
        public const string Button1Foreground = NeutralWhiteBrush;
        public const string Button1MouseOverBackground = Primary700Brush;
        public const string Button1DisabledBackground = Neutral700Brush;

        public const string Button2Background = Primary500Brush;
        public const string Button2Foreground = NeutralWhiteBrush;
        public const string Button2MouseOverBackground = Primary700Brush;
        public const string Button2DisabledBackground = Neutral700Brush;

        /// <summary>
        /// Button4 swaps Button1's background and text keys: a NeutralWhiteBrush background with
        /// Primary500Brush text. It adds its own border and disabled keys.
        /// </summary>
        public const string Button4Background = NeutralWhiteBrush;
        public const string Button4Foreground = Primary500Brush;
        public const string Button4BorderBrush = Neutral700Brush;
        public const string Button4MouseOverForeground = Primary800Brush;
        public const string Button4DisabledBackground = Neutral200Brush;
        public const string Button4DisabledForeground = Neutral800Brush;

        public const string Button5Background = NeutralWhiteBrush;
        public const string Button5Foreground = Neutral800Brush;
        public const string Button5BorderBrush = Neutral400Brush;
        public const string Button5DisabledBackground = Neutral200Brush;

        public const string Button6Background = NeutralWhiteBrush;
        public const string Button6Foreground = Danger900Brush;
        public const string Button6BorderBrush = Neutral700Brush;
        public const string Button6MouseOverForeground = Danger700Brush;

        public const string Button7Background = NeutralWhiteBrush;
        /// <summary>
        /// Button7's foreground and border both resolve to Primary500Brush.
        /// </summary>
        public const string Button7Foreground = Primary500Brush;
        public const string Button7BorderBrush = Primary500Brush;

        /// <summary>
        /// Button8's foreground changes from Neutral800Brush to Neutral700Brush on mouse-over, and
        /// its border changes from Neutral500Brush to Neutral700Brush.
        /// </summary>
        public const string Button8Foreground = Neutral800Brush;
        public const string Button8BorderBrush = Neutral500Brush;
        public const string Button8MouseOverBackground = NeutralWhiteBrush;
        public const string Button8MouseOverForeground = Neutral700Brush;
        public const string Button8MouseOverBorderBrush = Neutral700Brush;

        /// <summary>
        /// Button9 and Button6 share a NeutralWhiteBrush background and a Danger700Brush mouse-over
        /// foreground. At rest, Button9 uses Danger800Brush for text and border, while Button6 uses
        /// Danger900Brush text with a Neutral700Brush border.
        /// </summary>
        public const string Button9Background = NeutralWhiteBrush;
        public const string Button9Foreground = Danger800Brush;
        public const string Button9BorderBrush = Danger800Brush;
        public const string Button9MouseOverForeground = Danger700Brush;

        public const string Button10Background = Neutral300Brush;
        public const string Button10Foreground = Neutral800Brush;
        public const string Button10BorderBrush = Neutral500Brush;
        public const string Button10DisabledBackground = Neutral200Brush;

        /// <summary>
        /// Button12's background, mouse-over background and disabled background all resolve to
        /// Neutral100Brush, so a lookup by any of the three returns the same resource.
        /// </summary>
        public const string Button12Background = Neutral100Brush;
        public const string Button12Foreground = Neutral800Brush;
        public const string Button12MouseOverBackground = Neutral100Brush;
        public const string Button12DisabledBackground = Neutral100Brush;

        /** Radio Button **/

        public const string RadioButtonStaticBackground = Neutral400Brush;
        /// <summary>
        /// Radio button keys come in state groups of background, border and glyph. In each of the
        /// five groups the background and border share one base key, and every glyph is
        /// NeutralWhiteBrush.
        /// </summary>
        public const string RadioButtonStaticBorder = Neutral400Brush;
        public const string RadioButtonStaticGlyph = NeutralWhiteBrush;

        /// <summary>
        /// The Static and Disabled groups resolve to the same three base keys, as do DisabledOn and
        /// Pressed, so these states differ only by key name.
        /// </summary>
        public const string RadioButtonDisabledBackground = Neutral400Brush;
        public const string RadioButtonDisabledBorder = Neutral400Brush;
        public const string RadioButtonDisabledGlyph = NeutralWhiteBrush;

        public const string RadioButtonDisabledOnBackground = Neutral300Brush;
        public const string RadioButtonDisabledOnBorder = Neutral300Brush;
        public const string RadioButtonDisabledOnGlyph = NeutralWhiteBrush;

        public const string RadioButtonPressedBackground = Neutral300Brush;
        public const string RadioButtonPressedBorder = Neutral300Brush;
        public const string RadioButtonPressedGlyph = NeutralWhiteBrush;

        public const string RadioButtonCheckedBackground = Success600Brush;
        public const string RadioButtonCheckedBorder = Success600Brush;
        public const string RadioButtonCheckedGlyph = NeutralWhiteBrush;


        /** RadioButton **/
        public const string RadioButton1Background = NeutralWhiteBrush;
        /// <summary>
        /// In this second radio button set, RadioButton1 text is Primary500Brush and becomes
        /// Neutral700Brush when disabled. RadioButton2 text and border change from Neutral keys to
        /// Primary500Brush when checked.
        /// </summary>
        public const string RadioButton1Foreground = Primary500Brush;
        public const string RadioButton1DisabledForeground = Neutral700Brush;

        public const string RadioButton2Foreground = Neutral900Brush;
        public const string RadioButton2BorderBrtush = Neutral400Brush;
        public const string RadioButton2CheckedForeground = Primary500Brush;
        public const string RadioButton2CheckedBorderBrtush = Primary500Brush;

        /** GlyphButton **/
        public const string GlyphButton1Foreground = Primary500Brush;
        /// <summary>
        /// GlyphButton1 uses Primary500Brush and falls back to Neutral700Brush when disabled, the
        /// same key GlyphButton3 uses at rest.
        /// </summary>
        public const string GlyphButton1DisabledForeground = Neutral700Brush;

        public const string GlyphButton2Foreground = Neutral900Brush;

        public const string GlyphButton3Foreground = Neutral700Brush;

        /** Input **/
        //TextBox,DateTimePicker
        public const string InputBorderBrush = Neutral400Brush;
        /// <summary>
        /// The input borders are Neutral400Brush normally, Neutral600Brush for the alternate
        /// border, Primary300Brush when focused and Danger800Brush on error. ErrorTextForeground
        /// uses Danger900Brush.
        /// </summary>
        public const string Input1BorderBrush = Neutral600Brush;
        public const string FocusedInputBorderBrush = Primary300Brush;
        public const string ErrorInputBorderBrush = Danger800Brush;
        public const string ErrorTextForeground = Danger900Brush;

        /// <summary>
        /// GlyphButtonForeground has no number and resolves to Danger800Brush, unlike the numbered
        /// GlyphButton keys above, which use Primary and Neutral keys.
        /// </summary>
        public const string GlyphButtonForeground = Danger800Brush;

        /** Panel **/
        public const string PanelBorderBrush = Neutral500Brush;
        public const string Panel2BorderBrush = Neutral400Brush;
        public const string Panel3BorderBrush = Neutral100Brush;
        /// <summary>
        /// PanelBorder3Brush and Panel3BorderBrush are distinct constants that resolve to different
        /// base keys, Primary500Brush and Neutral100Brush.
        /// </summary>
        public const string PanelBorder3Brush = Primary500Brush;
        public const string PanelBorder4Brush = Neutral300Brush;

        /** Banner **/
        public const string BannerBackgroundBrush = SeaMistBrush;
        /// <summary>
        /// The banner icon resolves to Success600Brush, the same key as the checked radio button.
        /// </summary>
        public const string BannerIconForeground = Success600Brush;

        /** Tooltip **/
        public const string TooltipBackground = Neutral800Brush;
        /// <summary>
        /// The tooltip pairs Neutral800Brush behind NeutralWhiteBrush text.
        /// </summary>
        public const string TooltipForeground = NeutralWhiteBrush;

        /** Icons **/
        public const string Icon1Foreground = Neutral700Brush;

        /// <summary>
        /// Icon2 is the only icon key with a background. Icon3Foreground and Icon5Foreground both
        /// resolve to Primary500Brush.
        /// </summary>
        public const string Icon2Foreground = Neutral800Brush;
        public const string Icon2Background = Neutral100Brush;

        public const string Icon3Foreground = Primary500Brush;

        public const string Icon4Foreground = Success800Brush;

        public const string Icon5Foreground = Primary500Brush;

        public const string Icon6Foreground = NeutralWhiteBrush;

        public const string Icon7Foreground = BlueIconBrush;

        public const string Icon8Foreground = Primary700Brush;

        public const string WarningBackground = WarningBrush;
        /// <summary>
        /// WarningForeground uses Warning900Brush, and WarningBackground uses the separate
        /// WarningBrush key.
        /// </summary>
        public const string WarningForeground = Warning900Brush;

        public const string Warning1Background = Warning1Brush;

        /** ErrorBackground **/
        public const string ErrorBackground = ErrorBrush;
        /// <summary>
        /// ShortcutBrush resolves to "Primary500Brush" and is a separate key from ShortcutStyle
        /// further down.
        /// </summary>
        public const string ShortcutBrush = Primary500Brush;

        public const string ErrorTextBlock1Brush = Danger800Brush;
        public const string ErrorTextBlock2Brush = Danger900Brush;

        /// <summary>
        /// TextBlockBlueForegroundBrush resolves to Primary500Brush, the same as Button1Background
        /// and Icon3Foreground.
        /// </summary>
        public const string TextBlockBlueForegroundBrush = Primary500Brush;

        /** CheckBox1 **/

        public const string CheckBox1StaticBackground = NeutralWhiteBrush;
        /// <summary>
        /// CheckBox1's border is Primary500Brush in all four states. Its glyph is NeutralWhiteBrush
        /// at rest and when pressed, and Neutral800Brush on mouse-over and when disabled.
        /// </summary>
        public const string CheckBox1StaticBorder = Primary500Brush;
        public const string CheckBox1StaticGlyph = NeutralWhiteBrush;

        public const string CheckBox1MouseOverBackground = NeutralWhiteBrush;
        public const string CheckBox1MouseOverBorder = Primary500Brush;
        public const string CheckBox1MouseOverGlyph = Neutral800Brush;

        /// <summary>
        /// Only the pressed state changes CheckBox1's background to Primary500Brush, the same key
        /// as its border.
        /// </summary>
        public const string CheckBox1PressedBackground = Primary500Brush;
        public const string CheckBox1PressedBorder = Primary500Brush;
        public const string CheckBox1PressedGlyph = NeutralWhiteBrush;

        public const string CheckBox1DisabledBackground = Neutral200Brush;
        public const string CheckBox1DisabledBorder = Primary500Brush;
        public const string CheckBox1DisabledGlyph = Neutral800Brush;
        public const string CheckBox1OuterBoderBrush = Neutral400Brush;

        public const string CheckBox1TextForeground = Neutral800Brush;

        /** CheckBox2 **/
        public const string CheckBox2StaticBackground = NeutralWhiteBrush;
        /// <summary>
        /// CheckBox2 resolves its static, mouse-over and pressed states to the same three keys:
        /// NeutralWhiteBrush, Primary500Brush and Neutral800Brush. Its disabled group declares
        /// background and glyph only.
        /// </summary>
        public const string CheckBox2StaticBorder = Primary500Brush;
        public const string CheckBox2StaticGlyph = Neutral800Brush;

        public const string CheckBox2MouseOverBackground = NeutralWhiteBrush;
        public const string CheckBox2MouseOverBorder = Primary500Brush;
        public const string CheckBox2MouseOverGlyph = Neutral800Brush;

        public const string CheckBox2PressedBackground = NeutralWhiteBrush;
        public const string CheckBox2PressedBorder = Primary500Brush;
        public const string CheckBox2PressedGlyph = Neutral800Brush;

        public const string CheckBox2DisabledBackground = Neutral700Brush;
        public const string CheckBox2DisabledGlyph = NeutralWhiteBrush;

        public const string CheckBox2TextForeground = Neutral900Brush;

        /** Control **/
        public const string ControlBorder1Brush = Neutral400Brush;
        /// <summary>
        /// ControlBorder2Brush is the only alias that resolves to Primary400Brush.
        /// </summary>
        public const string ControlBorder2Brush = Primary400Brush;
        public const string ControlBackground1Brush = NeutralWhiteBrush;
        public const string ControlBackground2Brush = Primary50Brush;

        /** Separators **/
        public const string Separator1Background = Neutral300Brush;
        public const string Separator2Background = Neutral400Brush;

        /** MenuItem **/
        public const string MenuItemBackgroundColor = NeutralWhiteBrush;

        /** ContextMenuStyle **/
        public const string ContextMenuBorder1Brush = NeutralWhiteBrush;

        /** MenuItem1 **/
        public const string MenuItem1BackgroundColor = Primary50Brush;

        /// <summary>
        /// These MenuItem keys end in Color but are assigned brush keys. MenuItem1ForegroundColor
        /// resolves to "Neutral900Brush", not to one of the Color keys above.
        /// </summary>
        public const string MenuItem1ForegroundColor = Neutral900Brush;

        /** TopTabHeaderStyle **/

        public const string TopTabHeaderBackground = Primary50Brush;
        /// <summary>
        /// A top tab keeps Neutral900Brush text whether checked or not. Checking changes the
        /// background from Primary50Brush to NeutralWhiteBrush.
        /// </summary>
        public const string TopTabHeaderCheckedBackground = NeutralWhiteBrush;

        public const string TopTabHeaderTextCheckedForeground = Neutral900Brush;
        public const string TopTabHeaderImageFill = Neutral700Brush;

        public const string TopTabHeaderTextForeground = Neutral900Brush;
        public const string TopTabHeaderOutlineBrush = Neutral300Brush;
        public const string TopTabHeaderCheckedUnderlineBrush = Primary800Brush;

        /** UnreadMessage **/
        public const string UnreadMessageSeperatorBrush = Primary300Brush;
        /// <summary>
        /// The unread-message separator, left border and indicator each use a different Primary
        /// step: 300, 800 and 500.
        /// </summary>
        public const string UnreadMessageLeftBorderBrush = Primary800Brush;
        public const string UnreadMessageIndicatorBrush = Primary500Brush;

        /** SideTabHeader **/
        public const string SideTabHeaderBackground = NeutralWhiteBrush;

        /// <summary>
        /// Unlike top tabs, side tabs change text from Neutral800Brush and the image from
        /// Neutral700Brush to Primary500Brush when checked.
        /// </summary>
        public const string SideTabHeaderTextForeground = Neutral800Brush;
        public const string SideTabHeaderTextCheckedForeground = Primary500Brush;

        public const string SideTabHeaderImageFill = Neutral700Brush;
        public const string SideTabHeaderImageCheckedFill = Primary500Brush;

        /** SideBar **/
        public const string SideBarBackground = Primary50Brush;

        /** List **/
        public const string SelectionBackground = Neutral100Brush;
        /// <summary>
        /// List item text is Neutral900Brush and highlighted text is Primary500Brush, over a
        /// Neutral100Brush selection background.
        /// </summary>
        public const string ListItemForeground = Neutral900Brush;
        public const string HighlghtedListItemForeground = Primary500Brush;

        /** Check **/
        public const string SuccessCheckFill = Success700Brush;

        /* ListHighlightBrush */
        public const string ListHighlightBrush = "ListHighlightBrush";

        /* Text Block */
        public const string TextBlock1Style = "TextBlock1Style";

        /// <summary>
        /// TextBlock style keys are numbered 1 to 38 without gaps, plus the TextBlock4StyleLight
        /// and TextBlock22SmallStyle variants. A lookup by a new key finds a style only if one is
        /// declared under that exact string.
        /// </summary>
        public const string TextBlock2Style = "TextBlock2Style";
        public const string TextBlock3Style = "TextBlock3Style";
        public const string TextBlock4Style = "TextBlock4Style";
        public const string TextBlock4StyleLight = "TextBlock4StyleLight";
        public const string TextBlock5Style = "TextBlock5Style";
        public const string TextBlock6Style = "TextBlock6Style";
        public const string TextBlock7Style = "TextBlock7Style";
        public const string TextBlock8Style = "TextBlock8Style";
        public const string TextBlock9Style = "TextBlock9Style";
        public const string TextBlock10Style = "TextBlock10Style";
        public const string TextBlock11Style = "TextBlock11Style";
        public const string TextBlock12Style = "TextBlock12Style";
        public const string TextBlock13Style = "TextBlock13Style";
        public const string TextBlock14Style = "TextBlock14Style";
        public const string TextBlock15Style = "TextBlock15Style";

        public const string TextBlock16Style = "TextBlock16Style";
        public const string TextBlock17Style = "TextBlock17Style";
        public const string TextBlock18Style = "TextBlock18Style";
        public const string TextBlock19Style = "TextBlock19Style";
        public const string TextBlock20Style = "TextBlock20Style";
        public const string TextBlock21Style = "TextBlock21Style";
        public const string TextBlock22Style = "TextBlock22Style";
        public const string TextBlock22SmallStyle = "TextBlock22SmallStyle";
        public const string TextBlock23Style = "TextBlock23Style";

        public const string TextBlock24Style = "TextBlock24Style";
        public const string TextBlock25Style = "TextBlock25Style";
        public const string TextBlock26Style = "TextBlock26Style";
        public const string TextBlock27Style = "TextBlock27Style";
        public const string TextBlock28Style = "TextBlock28Style";
        public const string TextBlock29Style = "TextBlock29Style";
        public const string TextBlock30Style = "TextBlock30Style";
        public const string TextBlock31Style = "TextBlock31Style";
        public const string TextBlock32Style = "TextBlock32Style";
        public const string TextBlock33Style = "TextBlock33Style";
        public const string TextBlock34Style = "TextBlock34Style";
        public const string TextBlock35Style = "TextBlock35Style";
        public const string TextBlock36Style = "TextBlock36Style";
        public const string TextBlock37Style = "TextBlock37Style";
        public const string TextBlock38Style = "TextBlock38Style";
        public const string BlockTextStyle = "BlockTextStyle";

        /// <summary>
        /// These error style keys differ from ErrorTextBlock1Brush and ErrorTextBlock2Brush only by
        /// suffix, and they name different resources.
        /// </summary>
        public const string ErrorTextBlock1Style = "ErrorTextBlock1Style";
        public const string ErrorTextBlock2Style = "ErrorTextBlock2Style";
        public const string ErrorTextBlock3Style = "ErrorTextBlock3Style";

        public const string InteractiveTextBlockStyle = "InteractiveTextBlockStyle";
        public const string HighlightedTextStyle = "HighlightedTextStyle";
        public const string HighlightedRunStyle = "HighlightedRunStyle";

        /** Button **/
        public const string Button1Style = "Button1Style";
        /// <summary>
        /// Button style keys run from 1 to 12 and are separate from the Button colour keys above.
        /// "Button1Style" and Button1Background's "Primary500Brush" name different resources.
        /// </summary>
        public const string Button2Style = "Button2Style";
        public const string Button3Style = "Button3Style";
        public const string Button4Style = "Button4Style";
        public const string Button5Style = "Button5Style";
        public const string Button6Style = "Button6Style";
        public const string Button7Style = "Button7Style";
        public const string Button8Style = "Button8Style";
        public const string Button9Style = "Button9Style";
        public const string Button10Style = "Button10Style";
        public const string Button11Style = "Button11Style";
        public const string Button12Style = "Button12Style";

        public const string ToggleButton1Style = "ToggleButton1Style";

        /** RadioButton **/
        public const string RadioButton1Style = "RadioButton1Style";

        /** Hyperlink **/
        public const string HyperlinkStyle = "HyperlinkStyle";
        /// <summary>
        /// The three hyperlink style keys are independent strings; none aliases another.
        /// </summary>
        public const string Hyperlink1Style = "Hyperlink1Style";
        public const string Hyperlink2Style = "Hyperlink2Style";

        public const string ShortcutStyle = "ShortcutStyle";

        /** CheckBox **/
        public const string CheckBox1Style = "CheckBox1Style";
        /// <summary>
        /// CheckBox2Style is the style key for the CheckBox2 colour group above, but it holds its
        /// own name rather than any of those brush keys.
        /// </summary>
        public const string CheckBox2Style = "CheckBox2Style";

        /** TopTabHeaderStyle **/
        public const string TopTabHeaderStyle = "TopTabHeaderStyle";

        /** InboxFilterStyle **/
        public const string InboxFilterStyle = "InboxFilterStyle";

        /** Textbox **/
        public const string TextBox1Style = "TextBox1Style";

        /// <summary>
        /// TextBox2Style is separate from Paragraph16TextBoxStyle and Paragraph14TextBoxStyle, so
        /// each resolves to its own style.
        /// </summary>
        public const string TextBox2Style = "TextBox2Style";

        /** Attachments **/
        public const string CommunicationInputTextBoxStyle = "CommunicationInputTextBoxStyle";

        public const string FileNameTextBlockStyle = "FileNameTextBlockStyle";

        /** Watermarks     **/
        public const string Watermark1Style = "Watermark1Style";

        /// <summary>
        /// Watermark2Style, like every style key in this class, holds its own name, so renaming the
        /// string requires the matching resource key to change with it.
        /// </summary>
        public const string Watermark2Style = "Watermark2Style";
    }
}

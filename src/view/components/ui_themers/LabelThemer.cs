using UnityEngine;
using UnityEngine.UI;
using alsanex.ralleria.application;

namespace alsanex.ralleria.view.components.ui_themers {
  public class LabelThemer : BaseThemer {

    // ----------------------------------------------------------------
    // Utilities
    /// <summary>
    /// Set the text element's theme - assumes the element's gameObject holds a Text component
    /// </summary>
    /// <returns>Theme object</returns>
    public override model.vo.BaseThemeVO ApplyTheme () {
      // retrieve the proxy that will provide the themes
      ThemesProxy themesProxy = RalleriaApplicationFacade.GetInstance ().RetrieveProxy ("ThemesProxy") as ThemesProxy;
      
      if (themesProxy != null) {

        // retrieve the actual theme
        model.vo.LabelThemeVO theme = themesProxy.GetLabelTheme (ThemeId);

        if (theme != null) {

          // finally, setup the text element
          Text text = this.gameObject.GetComponent<Text> ();
          if (text != null) {
            // Font size changes only together with the font, so a theme without a font keeps the
            // label's size.
            if (theme.font != null) {
              text.font = theme.font;
              text.fontSize = theme.fontSize;
            }
            
            // Colour is applied even without a font, so a colour-only theme still takes effect.
            text.color = theme.colorTheme.color;
          }

        } // if theme

        return theme;
      } // if proxy

      return null;
    } // ApplyTheme
    // ----------------------------------------------------------------
  } // class LabelThemer
} // namespace

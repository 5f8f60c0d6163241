using UnityEngine;
using UnityEngine.UI;
using alsanex.ralleria.application;

namespace alsanex.ralleria.view.components.ui_themers {
  public class ButtonThemer : BaseThemer {

    // ----------------------------------------------------------------
    // Utilities
    /// <summary>
    /// Set the button image element's theme
    /// </summary>
    /// <returns>Theme object</returns>
    public override model.vo.BaseThemeVO ApplyTheme () {
      // retrieve the proxy that will provide the themes
      ThemesProxy themesProxy = RalleriaApplicationFacade.GetInstance ().RetrieveProxy ("ThemesProxy") as ThemesProxy;

      if (themesProxy != null) {

        // retrieve the actual theme
        model.vo.ButtonThemeVO theme = themesProxy.GetButtonTheme (ThemeId);

        if (theme != null) {

          // finally, setup various states
          Image image = this.gameObject.GetComponent<Image>();
          Button button = this.gameObject.GetComponent<Button>();
          // The search includes inactive children, and only the first Text found is themed.
          Text label = this.gameObject.GetComponentInChildren<Text>();

          if (image != null) {
 
            // the default state
            if (theme.defaultStateSprite != null){
              image.sprite = theme.defaultStateSprite;
            }

            // apply the theme color to the image, keeping its original alpha
            Color originalColor = image.color;
            // Keeping the alpha lets a button faded in the scene stay faded under any theme
            // colour.
            image.color = new Color (theme.colorTheme.color.r, theme.colorTheme.color.g, theme.colorTheme.color.b, originalColor.a);
          }

          if (button != null) {
            // the other states
            button.targetGraphic = image;
            if (theme.pressedStateSprite != null) {
              // The highlighted and disabled sprites are cleared, so only the pressed state swaps
              // sprites. Without a pressed sprite, the existing sprite state is kept.
              SpriteState spriteState = new SpriteState();
              spriteState.pressedSprite = theme.pressedStateSprite;
              spriteState.highlightedSprite = null;
              spriteState.disabledSprite = null;
              button.spriteState = spriteState;
            }
          }

          // should we apply font stuff too
          if (label != null && theme.labelTheme != null) {
            label.font = theme.labelTheme.font;
            label.fontSize = theme.labelTheme.fontSize;
            label.color = theme.labelTheme.colorTheme.color;
          }

        } // if theme

        return theme;
      } // if proxy

      return null;
    } // ApplyTheme
    // ----------------------------------------------------------------

  } // class ButtonThemer
} // namespace

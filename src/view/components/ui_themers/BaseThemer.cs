/*
 * Base for components that apply the theme looked up by ThemeId and return it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace alsanex.ralleria.view.components.ui_themers {
  public abstract class BaseThemer : MonoBehaviour {

    public string ThemeId;

    public abstract model.vo.BaseThemeVO ApplyTheme ();
  } // class BaseThemer
} // namespace

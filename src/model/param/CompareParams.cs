/*
 * Carries the two bike configurations to compare, the current compare side, and the application
 * state to return to afterwards.
 */
using UnityEngine;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.proxies;

namespace alsanex.ralleria.model.param
{
    public class CompareParams
    {
        public ModelConfigVO LeftBike { get; set; }

        public ModelConfigVO RightBike { get; set; }

        public CompareSides Side { get; set; }

        public ApplicationState GoBackToState { get; set; }

        public CompareParams()
        {
            
        }
    }
}

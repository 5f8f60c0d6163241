/*
 * Carries the parts chosen for editing together with their scene objects and whether they replace
 * an existing part. The constructor sets parts, partsBranch, isReplacement and index, with index
 * defaulting to 0. orientation, spacing (0.7), the swipe area bounds, which default to (0,0) and
 * (1,1), and centerOffset keep their initializers unless callers change them.
 */
using UnityEngine;
using System.Collections.Generic;
using alsanex.ralleria.model.vo;

namespace alsanex.ralleria.model.param
{
    /// <summary>
    /// Edit parts parameters
    /// </summary>
    public class EditPartsParams
    {
        public int index;
        public float orientation;
        public float spacing = .7f;
        public Vector2 swipeAreaMin = new Vector2(0.0f, 0.0f);
        public Vector2 swipeAreaMax = new Vector2(1.0f, 1.0f);
        public Vector3 centerOffset = new Vector3(0.0f, 0.0f, 0.0f);

        public EditPartsParams(List<PartVO> aParts, List<GameObject> aPartsBranch, bool aIsReplacement, int aIndex = 0)
        {
            parts = aParts;
            partsBranch = aPartsBranch;
            isReplacement = aIsReplacement;
            index = aIndex;
        }

        /// <summary>
        /// Selected parts
        /// </summary>
        public List<PartVO> parts { get; set; }

        public List<GameObject> partsBranch { get; set; }


        /// <summary>
        /// Is selected parts are replacement of existing part
        /// </summary>
        public bool isReplacement { get; set; }
    }
}

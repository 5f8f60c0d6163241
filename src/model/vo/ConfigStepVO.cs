namespace alsanex.ralleria.model.vo
{
    /// <summary>
    /// Configurator step
    /// </summary>
    public class ConfigStepVO
    {
        #region Enums

        /// <summary>
        /// Configurator step types
        /// </summary>
        public enum STEP_TYPE
        {
            /// <summary>
            /// The step type decides whether PartParams is used.
            /// </summary>
            CATEGORY,
            PART_TYPES,
            PARTS,
            COLOR,
            OPTIONAL
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigStepVO() 
        {
        }

        /// <summary>
        /// The step type
        /// </summary>
        public STEP_TYPE Type { get; set; }
        /// <summary>
        /// Parameters for the part types
        /// </summary>
        public param.PartTypesParam PartParams { get; set; }
    }
}

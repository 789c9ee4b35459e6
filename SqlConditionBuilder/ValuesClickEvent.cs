/*
 * Carries the state of a click on a field's values: the field, a display string and a raw values
 * string. The field is fixed at construction, while both strings and the StopPropagation flag stay
 * writable, so whoever receives the object can rewrite them.
 */
using ElneFen.SyvonixDAL;

namespace SqlConditionBuilder
{
    public class ValuesClickEvent
    {
        #region Private properties
        private IDbField _CurrentField;
        private bool _StopPropagation;
        private string _strValuesDisplay = string.Empty;
        private string _strValues = string.Empty;
        #endregion

        #region Constructor
        public ValuesClickEvent(IDbField CurrentField, string ValuesDisplay, string Values)
        {
            _CurrentField = CurrentField;
            _strValuesDisplay = ValuesDisplay;
            _strValues = Values;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Read-only, so only the constructor assigns it.
        /// </summary>
        public IDbField CurrentField { get { return this._CurrentField; } }

        public string Values
        {
            get { return this._strValues; }
            set { this._strValues = value; }
        }
        public string ValuesDisplay
        {
            get { return this._strValuesDisplay; }
            set { this._strValuesDisplay = value; }
        }

        /// <summary>
        /// Starts false until a receiver sets it.
        /// </summary>
        public bool StopPropagation { get { return this._StopPropagation; } set { this._StopPropagation = value; } }
        #endregion
    }

}

/*
 * Pairs an arbitrary object value with the text shown for it, and publishes the two property names
 * as constants so code that binds by member name can use them.
 */
namespace SqlConditionBuilder
{
    public class ComboBoxItem
    {
        #region Public constant

        /// <summary>
        /// These strings must match the property names exactly, or lookups by name fail.
        /// </summary>
        public const string DISPLAY_MEMBER = "Text";
        public const string VALUE_MEMBER = "Value";

        #endregion

        #region private variable
        object _Value;
        string _strText = string.Empty;
        #endregion

        #region Constructor
        public ComboBoxItem(object Value, string Text)
        {
            _Value = Value;
            _strText = Text;
        }
        #endregion

        #region Public Properties
        public object Value { get { return this._Value; } set { this._Value = value; }  }
        public string Text { get { return this._strText; } set { this._strText = value; } }
        #endregion
    }
}

/*
 * A top-level control that stacks GroupOfConditionItems controls in grpSubItems, with an "Add
 * condition" link below them. Groups are added from the link or rebuilt from XML, and each group
 * carries the connector to the next. Init must supply the table before groups are created or
 * SELECT text is built. GetSQLCondition wraps all the groups in one outer pair of parentheses, and
 * GetSQLSelect and GetSQLSelectCount append it as a WHERE clause. ToXml writes an SQLConditions
 * element whose children FromXml reads back. The file also declares the ValuesClickHandler
 * delegate used by both controls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using ElneFen;

namespace SqlConditionBuilder
{
    public partial class SqlConditionBuilder : UserControl
    {
        const string XML_ROOT = "SQLConditions";
        const string XML_ATT_NAME = "Name";
        ElneFen.SyvonixDAL.IDbTable _Table;

        public event ValuesClickHandler OnValuesClick = delegate { };
        public SqlConditionBuilder()
        {
            InitializeComponent();
            Translations.TranslateForm(this);
            // Starting layout: no groups and the link at the top, so the control is only the
            // link's height plus 10.
            Height = lnAddCondition.Height + 10;
            grpSubItems.Height = 0;
            lnAddCondition.Top = 0;

        }
        public void Init(ElneFen.SyvonixDAL.IDbTable TableStructure)
        {
            _Table = TableStructure;
        }
        public void FromXml(XmlNode Node)
        {
            // Each child node becomes a group. Unlike adding from the link, nothing calls
            // DisplayLogical here, so connectors come only from each group's own Logic element.
            Clear();
            for (int i = 0; i < Node.ChildNodes.Count; i++)
            {
                XmlNode node = Node.ChildNodes[i];
                AddFromXml(node);
            }
        }
        public void Clear()
        {
            // Loops backwards so the indexes still in use stay valid if disposing a control
            // removes it from the collection. Clear then empties whatever is left.
            for (int i = grpSubItems.Controls.Count - 1; i >= 0; i--) grpSubItems.Controls[i].Dispose();
            grpSubItems.Controls.Clear();
            RecalculatePositions();
        }
        void AddFromXml(XmlNode Node)
        {
            GroupOfConditionItems item = new GroupOfConditionItems(_Table, Node);
            item.Resize+=new EventHandler(Item_Resize);
            item.OnRemove+=new EventHandler(Item_OnRemove);
            item.OnValuesClick+=new ValuesClickHandler(Item_OnValuesClick);
            item.Left = 5;
            item.Top = grpSubItems.Height + 10;
            grpSubItems.Controls.Add(item);
            RecalculatePositions();
        }
        private void lnAddCondition_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The previous last group shows its connector, so it is joined to the new group.
            if (grpSubItems.Controls.Count > 0) ((GroupOfConditionItems)grpSubItems.Controls[grpSubItems.Controls.Count - 1]).DisplayLogical();
            GroupOfConditionItems item = new GroupOfConditionItems(_Table);
            item.Resize+=new EventHandler(Item_Resize);
            item.OnRemove+=new EventHandler(Item_OnRemove);
            item.OnValuesClick += new ValuesClickHandler(Item_OnValuesClick);
            item.Left = 5;
            item.Top = grpSubItems.Height + 10;
            grpSubItems.Controls.Add(item);
            RecalculatePositions();
        }
        void Item_OnValuesClick(object sender, ref ValuesClickEvent e)
        {
            OnValuesClick(sender, ref e);
        }
        void Item_OnRemove(object sender, EventArgs e)
        {
            GroupOfConditionItems item = (GroupOfConditionItems)sender;
            grpSubItems.Controls.Remove(item);
            item.Dispose();
            // Unlike the group's own handler, this recalculates even when no groups are left, so
            // the link moves back to the top.
            if (grpSubItems.Controls.Count > 0) ((GroupOfConditionItems)grpSubItems.Controls[grpSubItems.Controls.Count - 1]).HideLogical();
            RecalculatePositions();
        }
        void Item_Resize(object sender, EventArgs e)
        {
            RecalculatePositions();
        }
        void RecalculatePositions()
        {
            // Uses the same stacking as in GroupOfConditionItems. For example, one group of height
            // 50 gets top 10, nBottom 65, and a group box height of 75.
            int nSum = 10;
            int nBottom = 0;
            int width = 0;
            for (int i = 0; i < grpSubItems.Controls.Count; i++)
            {
                Control c = grpSubItems.Controls[i];
                c.Top = nSum;
                nSum += c.Height + 5;
                nBottom = c.Top + c.Height + 5;
                if (width < c.Width) width = c.Width;
                c.Update();
            }
            if ((nBottom == 0) || (width == 0))
            {
                grpSubItems.Height = 0;
                grpSubItems.Visible = false;
            }
            else
            {
                grpSubItems.Height = nBottom + 10;
                grpSubItems.Width = width + 10;
                grpSubItems.Visible = true;
                grpSubItems.Update();
            }
            lnAddCondition.Top = grpSubItems.Top + grpSubItems.Height + 5;
            lnAddCondition.Update();
            Height = grpSubItems.Height + lnAddCondition.Height + 15;
            Width = (width == 0) ? lnAddCondition.Width + 5 : grpSubItems.Width + 5;
            Update();

        }
        public string GetSQLCondition()
        {
            // With no groups it returns an empty string, so the SELECT builders leave out WHERE.
            if (grpSubItems.Controls.Count == 0) return string.Empty;
            string condition="(";
            for (int i = 0; i<grpSubItems.Controls.Count; i++)
            {
                GroupOfConditionItems cond = (GroupOfConditionItems)grpSubItems.Controls[i];
                condition += cond.GetSQLCondition();
            }
            condition+=")";
            return condition;
        }
        public string GetSQLSelect()
        {
            // The table name goes inside square brackets, e.g. "SELECT * FROM [T] WHERE (…)".
            string sqlCmd="SELECT * FROM [" + _Table.TableName + "]";
            string condition = GetSQLCondition();
            if (condition == string.Empty) return sqlCmd;
            sqlCmd += " WHERE " + condition;
            return sqlCmd;
        }
        public string GetSQLSelectCount()
        {
            string sqlCmd = "SELECT count(*) AS CountOfRecord FROM [" + _Table.TableName + "]";
            string condition = GetSQLCondition();
            if (condition == string.Empty) return sqlCmd;
            sqlCmd += " WHERE " + condition;
            return sqlCmd;
        }
        public string ToXml(string Name)
        {
            // With no groups it returns an empty string rather than an empty element. The Name is
            // passed through XmlHelper.CleanAttribute before it goes into the attribute.
            if (grpSubItems.Controls.Count == 0) return string.Empty;
            string xml = "<" + XML_ROOT + " " + XML_ATT_NAME + "=\"" + XmlHelper.CleanAttribute(Name) + "\">";
            for (int i = 0; i < grpSubItems.Controls.Count; i++)
            {
                GroupOfConditionItems cond = (GroupOfConditionItems)grpSubItems.Controls[i];
                xml += cond.ToXml();
            }
            xml += "</"+XML_ROOT+">";
            return xml;
        }
    }
    /// <summary>
    /// The event argument is passed by ref, so a handler can change or replace it and the raiser
    /// sees the result.
    /// </summary>
    public delegate void ValuesClickHandler(object sender, ref ValuesClickEvent e);
}

/*
 * Drives the SQL condition builder control as a user would: it is placed on a shown form, then its
 * links are clicked and its combo and text boxes set through reflection on the private fields and
 * handlers of the control. The tests check the condition, SELECT and count text it produces, that
 * the control grows and shrinks with its items, that it round-trips through XML, and that a host
 * handler can supply the values. Groups and items are found by position in the grpSubItems group
 * boxes, in the order they were added.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using ElneFen;
using ElneFen.SyvonixDAL;
using SqlConditionBuilder;
using Xunit;
using static Tests.TestFiles;
using Builder = SqlConditionBuilder.SqlConditionBuilder;

namespace Tests
{
	/// <summary>
	/// The condition builder, through the links a user clicks in a host form.
	/// </summary>
	public class ConditionBuilderTests
	{
		private static IDbTable Table()
		{
			IDbTable table = DbObjectFactory.GetTable("T");
			table.Fields.Add(DbObjectFactory.GetField("Name", eFieldType.Text));
			table.Fields.Add(DbObjectFactory.GetField("Age", eFieldType.Long));
			table.Fields.Add(DbObjectFactory.GetField("Born", eFieldType.Date));
			table.Fields.Add(DbObjectFactory.GetField("Active", eFieldType.Boolean));
			return table;
		}

		private static Builder NewBuilder(IDbTable table)
		{
			// ToXml loads System.Web, whose config system under Mono no longer reads the test
			// assembly's config: the providers are read first, as a list would be opened first.
			System.Data.Common.DbProviderFactories.GetFactoryClasses();
			Form host = new Form();
			Builder builder = new Builder();
			host.Controls.Add(builder);
			// Visible, which the links' logic reads, is true only on a shown form.
			host.Show();
			builder.Init(table);
			return builder;
		}

		/// <summary>
		/// Reads a private instance field by its exact name. A wrong name makes GetField return
		/// null and the call throw NullReferenceException, so these names must match the control's
		/// own fields.
		/// </summary>
		private static T Get<T>(object control, string field)
		{
			return (T)control.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
		}

		private static void Click(object control, string link)
		{
			// Link handlers are called directly with a null event argument, so only handlers that
			// ignore their event arguments can be driven this way.
			control.GetType().GetMethod(link + "_LinkClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { control, null });
		}

		private static GroupOfConditionItems Group(Control parent, int index)
		{
			return (GroupOfConditionItems)Get<GroupBox>(parent, "grpSubItems").Controls[index];
		}

		private static ConditionItem Item(GroupOfConditionItems group, int index)
		{
			return (ConditionItem)Get<GroupBox>(group, "grpSubItems").Controls[index];
		}

		/// <summary>
		/// Picks field, comparison and value as a user does; true when a message box was shown.
		/// </summary>
		private static bool Choose(ConditionItem item, string field, int compare, string value)
		{
			// Selects the field by its displayed text. If nothing matches, the combo keeps its
			// previous field, and if several match, the last one wins.
			ComboBox fields = Get<ComboBox>(item, "cmbField");
			for (int i = 0; i < fields.Items.Count; i++)
			{
				if (((ComboBoxItem)fields.Items[i]).Text == field)
					fields.SelectedIndex = i;
			}
			Get<ComboBox>(item, "cmbCompare").SelectedIndex = compare;
			// A Boolean field is set through a value combo instead of the text box: index 1 stands
			// for TRUE and index 0 for any other value. No message box can appear on that path, so
			// the method returns false.
			if (field == "Active")
			{
				Get<ComboBox>(item, "cmbValues").SelectedIndex = value == "TRUE" ? 1 : 0;
				Invoke(item, "cmbValues_LostFocus");
				return false;
			}
			Get<TextBox>(item, "txtValues").Text = value;
			bool shown = false;
			// txtValues_LostFocus may show a modal message box, which blocks the call until it
			// closes. A Windows Forms timer still ticks inside that modal loop, so its tick notes
			// and closes any open form whose type name contains MessageBox, which lets the handler
			// return. OpenForms is copied first so that forms can close during the loop.
			Timer timer = new Timer { Interval = 200 };
			timer.Tick += delegate
			{
				foreach (Form form in new ArrayList(Application.OpenForms))
				{
					if (form.GetType().Name.Contains("MessageBox"))
					{
						shown = true;
						form.Close();
					}
				}
			};
			timer.Start();
			Invoke(item, "txtValues_LostFocus");
			timer.Stop();
			return shown;
		}

		private static void Invoke(object control, string handler)
		{
			control.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { control, EventArgs.Empty });
		}

		/// <summary>
		/// (Name = 'O''Brien' AND Age > 30 AND (Active = TRUE)) OR (Born IS NOT NULL)
		/// </summary>
		private static Builder Sample()
		{
			// Comparison index 0 gives =, and index 2 gives >. Index 1 combined with the value
			// NULL comes out as IS NOT NULL. The sub-condition hangs under the second item, and
			// setting the first group's cmbLogical to 1 joins the two groups with OR.
			Builder builder = NewBuilder(Table());
			Click(builder, "lnAddCondition");
			GroupOfConditionItems first = Group(builder, 0);
			Choose(Item(first, 0), "Name", 0, "O'Brien");
			Click(Item(first, 0), "lnkAddCondition");
			Choose(Item(first, 1), "Age", 2, "30");
			Click(Item(first, 1), "lnkAddSubCondition");
			Choose(Item(Get<GroupOfConditionItems>(Item(first, 1), "_subCondition"), 0), "Active", 0, "TRUE");
			Click(builder, "lnAddCondition");
			Get<ComboBox>(first, "cmbLogical").SelectedIndex = 1;
			Choose(Item(Group(builder, 1), 0), "Born", 1, "NULL");
			return builder;
		}

		/// <summary>
		/// Each item adds two pairs of parentheses, and each group and sub-condition adds one more
		/// pair. Quotes in text are doubled, and TRUE is written as -1.
		/// </summary>
		private const string SampleCondition = "(((([Name] = 'O''Brien')) AND (([Age] > 30)) AND (((([Active] = -1))))) OR ((([Born] IS NOT NULL))))";

		[Fact]
		public void BuildCondition_GrowsShrinksAndChecksNumbers()
		{
			Builder builder = NewBuilder(Table());
			// The control's height is compared after each step: adding a group or an item must
			// make it taller, and removing one must make it shorter.
			int empty = builder.Height;
			Click(builder, "lnAddCondition");
			GroupOfConditionItems group = Group(builder, 0);
			int one = builder.Height;
			Assert.True(one > empty);
			Click(Item(group, 0), "lnkAddCondition");
			int two = builder.Height;
			Assert.True(two > one);

			// Text in a Long field shows a message box and leaves the value unset, so Age becomes
			// IS NULL. A new item starts on the Name field with IS NULL.
			Assert.True(Choose(Item(group, 1), "Age", 0, "abc"));
			Assert.Equal("((([Name] IS NULL)) AND (([Age] IS NULL)))", group.GetSQLCondition());
			Assert.False(Choose(Item(group, 1), "Name", 0, "abc"));
			// A value in a Date field is written as quoted text. The items keep their places in
			// the group, so the re-chosen first item leads the condition.
			Assert.False(Choose(Item(group, 0), "Born", 0, "2026-01-02"));
			Assert.Equal("((([Born] = '2026-01-02')) AND (([Name] = 'abc')))", group.GetSQLCondition());

			Click(Item(group, 1), "lnkRemove");
			Assert.True(builder.Height < two);
			Click(Item(group, 0), "lnkRemove");
			Assert.True(builder.Height < one);
			// Removing a group's last item removes the group as well, which leaves no groups and
			// an empty condition.
			Assert.Empty(Get<GroupBox>(builder, "grpSubItems").Controls);
			Assert.Equal(string.Empty, builder.GetSQLCondition());

			// The last group is removed while the first one's operator combo is open.
			Click(builder, "lnAddCondition");
			Click(builder, "lnAddCondition");
			Click(Group(builder, 0), "lnkLogical");
			Click(Item(Group(builder, 1), 0), "lnkRemove");
			Click(builder, "lnAddCondition");
			// The second group was removed while the first group's operator combo was open. The
			// group added afterwards is still joined with AND, and both items default to Name IS
			// NULL.
			Assert.Equal("(((([Name] IS NULL))) AND ((([Name] IS NULL))))", builder.GetSQLCondition());
		}

		[Fact]
		public void SqlOut_OfGroupsItemsAndSubConditions()
		{
			Builder builder = Sample();
			Assert.Equal(SampleCondition, builder.GetSQLCondition());
			// The SELECT and count statements put the bracketed table name and WHERE in front of
			// the condition. With no condition there is no WHERE, as the AskListe check below
			// shows.
			Assert.Equal("SELECT * FROM [T] WHERE " + SampleCondition, builder.GetSQLSelect());
			Assert.Equal("SELECT count(*) AS CountOfRecord FROM [T] WHERE " + SampleCondition, builder.GetSQLSelectCount());

			string folder = NewFolder();
			ISyvonixList list = MakeList(folder, Row("Ann", "611", "", 30), Row("Bob", "622", "", 40));
			// The builder is built over the list's own AskListe table, so its statements feed
			// Export directly. Age > 35 keeps only the second row (40) and drops the first (30).
			// In the CSV the header is plain and text values are quoted.
			builder = NewBuilder(list.Database["AskListe"]);
			Assert.Equal("SELECT * FROM [AskListe]", builder.GetSQLSelect());
			Click(builder, "lnAddCondition");
			Choose(Item(Group(builder, 0), 0), "Age", 2, "35");
			string csv = Path.Combine(folder, "out.csv");
			Assert.True(list.Export(csv, new ArrayList { "Name" }, builder.GetSQLSelect(), builder.GetSQLSelectCount(), false, false), Message(list.LastException));
			Assert.Equal(new[] { "Name", "\"Bob\"" }, File.ReadAllLines(csv));
		}

		[Fact]
		public void SaveAndLoad_GivesTheSameCondition()
		{
			Builder saved = Sample();
			XmlDocument doc = new XmlDocument();
			// ToXml names the saved condition. FromXml on a builder over the same table restores
			// the same SQL and link texts, and the link texts come translated through
			// Translations.t.
			doc.LoadXml(saved.ToXml("sample"));
			Builder loaded = NewBuilder(Table());
			loaded.FromXml(doc.DocumentElement);
			Assert.Equal(SampleCondition, loaded.GetSQLCondition());
			GroupOfConditionItems first = Group(loaded, 0);
			Assert.Equal(Translations.t("ItemOR"), Get<LinkLabel>(first, "lnkLogical").Text);
			ConditionItem active = Item(Get<GroupOfConditionItems>(Item(first, 1), "_subCondition"), 0);
			Assert.Equal(Translations.t("ItemTRUE"), Get<LinkLabel>(active, "lnkValues").Text);

			loaded.Clear();
			Assert.Equal(string.Empty, loaded.GetSQLCondition());
			// Once Clear has run, ToXml gives an empty string rather than an empty element.
			Assert.Equal(string.Empty, loaded.ToXml("empty"));
		}

		[Fact]
		public void ValuesPickedByTheHost_BecomeOrComparisons()
		{
			Builder builder = NewBuilder(Table());
			// The event is passed by reference, so the handler's settings reach the control.
			// Values are separated by semicolons, and ValuesDisplay becomes the link text. Each
			// value turns into an equality, and the equalities are joined with OR inside the
			// item's parentheses.
			builder.OnValuesClick += delegate (object sender, ref ValuesClickEvent e)
			{
				Assert.Equal("Name", e.CurrentField.Name);
				e.Values = "a;b";
				e.ValuesDisplay = "a, b";
				e.StopPropagation = true;
			};
			Click(builder, "lnAddCondition");
			ConditionItem item = Item(Group(builder, 0), 0);
			Click(item, "lnkValues");
			Assert.Equal("(((([Name] = 'a') OR ([Name] = 'b'))))", builder.GetSQLCondition());
			Assert.Equal("a, b", Get<LinkLabel>(item, "lnkValues").Text);
		}
	}
}

/*
 * Edits a KeyValuePair as one horizontal row holding a label, a key text box and a value text box,
 * all kept in the model's Content list. When built from a property tree, SetValue(item, ex) fills
 * in the label and names both boxes, then copies the pair into them. TryParse later reads the
 * posted form values under those same names and converts the text back to TKey and TValue.
 */
using System;
using Ozeki;
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_KeyValuePairEditor_Model), "KeyValuePairEditor")]
	public class OzGPC_KeyValuePairEditor<TKey, TValue> : OzGPC_Input<KeyValuePair<TKey, TValue>>, IInput<KeyValuePair<TKey, TValue>>, IOzInputCollection
	{
		public OzGPC_KeyValuePairEditor_Model		Model { get { return base.Model as OzGPC_KeyValuePairEditor_Model; } }

		/// <summary>
		/// Stored on the model rather than in a field, so the model's GetHTML and IndexChildren
		/// work on the same list.
		/// </summary>
		public OzGPC_List							Content				{ get { return Model.Content; } private set { Model.Content = value; } }
		public OzGPC_Label							Label				{ get; private set; }
		public OzGPC_TextBox						TextBoxKey			{ get; private set; }
		public OzGPC_TextBox						TextBoxValue		{ get; private set; }

		

		public override string ToHtmlString(KeyValuePair<TKey, TValue> value)
		{
			return null;
		}



		public override void SetValue(object value)
		{
			// A boxed KeyValuePair gives a non-null nullable here. Any other non-null type gives
			// null and matches neither branch, so nothing changes.
			KeyValuePair<TKey, TValue>? item = value as KeyValuePair<TKey, TValue>?;

			if (item != null)
			{
				// A null key or value leaves that box with its previous text.
				if (item.Value.Key != null)
					TextBoxKey.Value = item.Value.Key.ToString();
				
				if (item.Value.Value != null)
					TextBoxValue.Value = item.Value.Value.ToString();

				Value = item.Value;

				return;
			}
			else
			if (value == null)
				base.SetValue(default(KeyValuePair<TKey, TValue>));
		}



		public override bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
		{
			// Ignores the request and returns the pair last stored by SetValue.
			to = Value;

			return true;
		}


	

		public OzGPC_KeyValuePairEditor()
			: this("", "", "", "", "", "")
		{}

		public OzGPC_KeyValuePairEditor(	string nameOfKey,			string nameOfValue,
										string valueOfKey,			string valueOfValue,
										string placeholderOfKey,	string placeholderOfValue
																									)
		{
			Content			= new OzGPC_List {Orientation = OzListItemType.Horizontal};
			Label			= new OzGPC_Label ();
			
			TextBoxKey		= new OzGPC_TextBox	(nameOfKey,		valueOfKey,		placeholderOfKey);
			TextBoxValue	= new OzGPC_TextBox	(nameOfValue,	valueOfValue,	placeholderOfValue);

			Content.AddItems(Label, TextBoxKey, TextBoxValue);
		}




		public void Clear()
		{
			// Only the boxes are emptied; Value keeps the last pair.
			TextBoxKey.Value = TextBoxValue.Value = "";

			Refresh();
		}



		public void SetValue (object item, OzPropertyTreeItem ex)
		{
			
			Label.DangerousHtml = ex.FormAttr.Label;

			
			FormatLabel(Label, ex.FormAttr.CSSLabel);

			
			string name = string.Empty;

		
			if (ex.ParentDescription != null && ex.ParentDescription.FormAttr != null && ex.ParentDescription.FormAttr.Name != null)
				name = ex.ParentDescription.FormAttr.Name;

			// Field names join the parent form name, this form name and the box ID, so "Settings",
			// "Pair" and "k1" give "SettingsPairk1". TryParse looks values up under exactly these
			// names, so the two must stay in step.
			TextBoxKey	.Name =	name + ex.FormAttr.Name + TextBoxKey	.ID;
			TextBoxValue.Name =	name + ex.FormAttr.Name + TextBoxValue.ID;
			


			SetValue(item);
		}



		/// <summary>
		/// Appends a colon to the label text, applies any CSS string, turns off wrapping, pushes
		/// the CSS with CSSUpdate and sets the class.
		/// </summary>
		private static OzGPC_Label FormatLabel(OzGPC_Label label, string csslabel, string lclass = "GeneratedLabel TextRight")
		{
			label.Text += ":";

			if (!string.IsNullOrEmpty(csslabel))
				label.CSS.BuildCSSFromString(csslabel);

			label.CSS.Text.WhiteSpace	= TextWhiteSpace.Nowrap;

			label.CSSUpdate();
			
			label.Class	= lclass;

			return label;
		}



		public bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues)
		{
			string key, value;

			// Both posted fields must be present; if either is missing, the pair is rebuilt from
			// the boxes' current text. Convert.ChangeType throws when the text does not fit the
			// type, as "abc" does for an int.
			if (from.TryGetValue(TextBoxKey.Name, out key) && from.TryGetValue(TextBoxValue.Name, out value))
			{
				TKey keyValue = (TKey)Convert.ChangeType(key, typeof(TKey));
				TValue valValue = (TValue)Convert.ChangeType(value, typeof(TValue));

				to = new KeyValuePair<TKey, TValue>(keyValue, valValue);
				
				return true;
			}

			to = parseValue();

			// Returns true on both paths and adds nothing to invalidValues.
			return true;
		}

		private KeyValuePair<TKey, TValue> parseValue()
		{
			TKey keyValue = (TKey)Convert.ChangeType(TextBoxKey.Value, typeof(TKey));
			TValue valValue = (TValue)Convert.ChangeType(TextBoxValue.Value, typeof(TValue));

			return new KeyValuePair<TKey, TValue>(keyValue, valValue);
		}

		public void SetValueOfObject(Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection)
		{}



		public override void Dispose()
		{
			if (IsDisposed) return;
			lock (SYNC) {
				// Checked again inside the lock so that when two threads call Dispose, the
				// children are released only once.
				if (IsDisposed) return;

				if (Label != null)
				{
					Label.Dispose();
					Label = null;
				}
				if (TextBoxKey != null)
				{
					TextBoxKey.Dispose();
					TextBoxKey = null;
				}
				if (TextBoxValue != null)
				{
					TextBoxValue.Dispose();
					TextBoxValue = null;
				}
				if (Content != null)
				{
					Content.Dispose();
					Content = null;
				}

				base.Dispose();
			}
		}
	}



	public class OzGPC_KeyValuePairEditor_Model : OzGPC_Input_Model
	{
		public OzGPC_List Content { get; set; }
		

		public override bool IndexChildren(Func<OzGPC, bool> function)
		{
			return IndexChildren(Content, function);
		}



		public override string GetHTML(OzHttpRequestParams req = null)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			// No wrapping element is written; the output is the markup of the Content list alone.
			Ozeki.OzGPC_KeyValuePairEditor_Model.Append(sb, Content, req);

			return sb.ToString();
		}
	}
}

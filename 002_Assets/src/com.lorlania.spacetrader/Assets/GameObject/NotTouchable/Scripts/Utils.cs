/*
 * A debug overlay that lists the public fields of the assigned Source component by reflection on
 * each OnGUI pass. It draws an editable text box for each int or float field and writes edited
 * values back to the component. Fields of other types get only a label.
 */
using System;
using System.Reflection;

using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;

using Vectrosity;

using FlatBuffers;

using TelveVia;




public class InGameInspector : MonoBehaviour
{

	public UnityEngine.Component Source { get; set; }

	void OnGUI()
	{
		if (this.Source != null)
		{
			System.Type type = this.Source.GetType();
			var fields = type.GetFields();
			foreach (var field in fields)
			{
				if (!field.IsPublic)
					continue;

				GUILayout.BeginHorizontal();
				GUILayout.Label(field.Name);

				if (field.FieldType == typeof(int))
				{
					int oldVal = System.Convert.ToInt32(field.GetValue(this.Source));
					int newVal = System.Convert.ToInt32(GUILayout.TextField(oldVal.ToString()));
					if (newVal != oldVal)
					{
						field.SetValue(this.Source, newVal);
					}
				}
				else if (field.FieldType == typeof(float))
				{
					float oldVal = System.Convert.ToSingle(field.GetValue(this.Source));
					string showVal = GUILayout.TextField(oldVal.ToString("0.00"));

					float newVal;
					// Text that doesn't parse as a float leaves the field unchanged, and a parsed
					// value is written only when it differs from the current one.
					if ( float.TryParse(showVal, out newVal) && (newVal != oldVal))
					{
						field.SetValue(this.Source, newVal);
					}
				}

				GUILayout.EndHorizontal();
			}
		}
	}
}

/*
 * Shared machinery for script-based expressions. ReplacePlaceholders swaps each placeholder token
 * in the script for a generated identifier and binds the value to that identifier in the engine,
 * so values reach the script as variables, not as source text. After evaluation, ReplaceInValue
 * and ReplaceInText map generated identifiers left in string results back to the values, using the
 * name map that ReplacePlaceholders filled. Both the engine and the map live as long as the
 * instance.
 */
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.ExpressionTypes;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

abstract class PlaceholderExpressionBase : ExpressionBase
{
	private IPropertyBag _javascriptEngine;
	private Dictionary<string, string> _normalizedPlaceholders = null;
	private Regex regexPlaceholder = new Regex(@"\W");

	public PlaceholderExpressionBase(string originalString) : base(originalString)
	{
	}

	/// <summary>
	/// The adapter is created once per instance. When the expression is enabled, the count of 10 is
	/// set before the adapter builds its Jint engine, which reads it as a 10-second timeout.
	/// </summary>
	protected IPropertyBag GetEngine()
	{
		if (this._javascriptEngine == null)
		{
			this._javascriptEngine = new ScriptEngineAdapter();

			if (this.IsEnabled())
			{
				this._javascriptEngine.GetCounter().SetCount(10);
			}
		}

		return this._javascriptEngine;
	}

	private Dictionary<string, string> NormalisedPlaceholders
	{
		get
		{
			if (this._normalizedPlaceholders == null)
			{
				this._normalizedPlaceholders = new Dictionary<string, string>();
			}
			return this._normalizedPlaceholders;
		}
	}

	protected string ReplacePlaceholders(string inString, IEnumerable<PlaceHolderContext> placeHolders)
	{
		int seq = 0;
		// Keys are taken longest first and the counter follows that order, so the two-digit suffix
		// gives each key's rank by length.
		foreach (PlaceHolderContext placeHolder in placeHolders.ToList().OrderByDescending((o) => o.Key.Length))
		{
			string pref = CommonConsts.NormalizePreffix;
			// The regex drops every character that may not stand in an identifier ("[[@Item.Id]]"
			// gives "ItemId"), and the counter keeps names unique.
			string nameToNormalise = regexPlaceholder.Replace(placeHolder.Key, "");
			// For the third placeholder with prefix "p" and key "a-b", the name is "pab02".
			string normalisedName = pref + nameToNormalise + seq++.ToString("D2");

			// Maps each generated name to its original key. ReplaceInText later searches this map
			// by value.
			this.NormalisedPlaceholders[normalisedName] = placeHolder.Key;
			inString = inString.Replace(ConstsStringExpression.Prefix + placeHolder.Key + ConstsStringExpression.Postfix, normalisedName);

			this.GetEngine().SetValue2(normalisedName, placeHolder.Value);
		}

		return inString;
	}

	/// <summary>
	/// Only strings, or string items of a list or an object, are rewritten. Other results are
	/// returned unchanged.
	/// </summary>
	protected object ReplaceInValue(object obj, IEnumerable<PlaceHolderContext> placeHolders)
	{
		if (obj is string)
		{
			obj = this.ReplaceInText((string)obj, placeHolders);
		}
		else if (obj is System.Collections.IList)
		{
			System.Collections.IList list = (System.Collections.IList)obj;
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i] is string)
				{
					list[i] = this.ReplaceInText((string)list[i], placeHolders);
				}
			}
		}
		else if (obj is IDictionary<string, object>)
		{
			IDictionary<string, object> dictionary = (IDictionary<string, object>)obj;
			foreach (string key in dictionary.Keys.Where(k => dictionary[k] is string).ToList())
			{
				dictionary[key] = this.ReplaceInText((string)dictionary[key], placeHolders);
			}
		}

		return obj;
	}

	protected string ReplaceInText(string expressionString, IEnumerable<PlaceHolderContext> placeHolders)
	{
		string normalizedExpression = expressionString;

		foreach (var placeHolder in placeHolders)
		{
			// Takes the first generated name stored for this key and skips keys that were never
			// bound. The value is inserted as text through string.Format.
			var normalizedPlaceholder = this.NormalisedPlaceholders.FirstOrDefault(np => np.Value == placeHolder.Key).Key;
			if (!string.IsNullOrEmpty(normalizedPlaceholder))
			{
				normalizedExpression = normalizedExpression.Replace(normalizedPlaceholder, string.Format("{0}", placeHolder.Value));
			}
		}

		return normalizedExpression;
	}
}

/*
 * Holds the state of one lookup field: its value text, field info, lookup items and a lock flag.
 * All of these are reached through plain getters and setters, and the setters do not consult the
 * lock.
 */
using zenririx.SPApps.Common.ServerExpressions.FieldsInfo;
using System.Collections.Generic;

sealed class LookupFieldContext
{
	private bool locked;
	private string valueText;
	private LookupFieldInfo lookupInfo;
	private IEnumerable<object> lookupItems;

	public LookupFieldContext()
	{
	}

	public string GetValueText()
	{
		return this.valueText;
	}

	public void SetValueText(string value)
	{
		this.valueText = value;
	}

	public LookupFieldInfo GetLookupInfo()
	{
		return this.lookupInfo;
	}

	public void SetLookupInfo(LookupFieldInfo value)
	{
		this.lookupInfo = value;
	}

	public IEnumerable<object> GetLookupItems()
	{
		return this.lookupItems;
	}

	public void SetLookupItems(IEnumerable<object> value)
	{
		this.lookupItems = value;
	}

	public bool IsLocked()
	{
		return this.locked;
	}

	/// <summary>
	/// The flag changes only while the context is unlocked. Once Lock(true) has run, the context
	/// stays locked, and Lock(false) on an unlocked context does nothing.
	/// </summary>
	public void Lock(bool value)
	{
		if (!this.locked)
		{
			this.locked = value;
		}
	}
}

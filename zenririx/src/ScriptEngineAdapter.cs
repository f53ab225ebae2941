/*
 * Wraps one Jint engine per instance, created on first use. Before the first script runs, the
 * shared library from ScriptCache is executed in that engine, and the library text is fetched once
 * per process under a static lock. SetValue2 and Execute2 work on the same engine, so variables
 * and functions persist between calls.
 */
using global::Jint;
using System;

sealed class ScriptEngineAdapter : IPropertyBag
{
	private bool initialized = false;
	private Engine _jintEvaluationEngine;
	private ICounter _timeoutSettings;

	public ScriptEngineAdapter()
	{

	}

	private static string CommonJSCode = string.Empty;
	private static object locker = new object();

	private Engine GetEngine()
	{
		if (this._jintEvaluationEngine == null)
		{
			this._jintEvaluationEngine = new Engine(this.AjustJintEngineOptions);
		}
		return this._jintEvaluationEngine;
	}

	public ICounter GetCounter()
	{
		if(this._timeoutSettings == null)
		{
			this._timeoutSettings = new TimeoutSettings();
		}
		return this._timeoutSettings;
	}

	public void SetValue2(string name, object value)
	{
		this.GetEngine().SetValue(name, value);
	}

	public object Execute2(string script)
	{
		this.InitJavascriptEngine();
		return this.GetEngine().Evaluate(script).ToObject();
	}

	private void InitJavascriptEngine()
	{
		if(this.initialized)
		{
			return;
		}

		lock (locker)
		{
			if (string.IsNullOrEmpty(CommonJSCode))
			{
				CommonJSCode = ScriptCache.GetInstance().LoadScript();
			}
		}
		
		this.GetEngine().Execute(CommonJSCode);
		this.initialized = true;
	}

	/// <summary>
	/// Runs inside the Engine constructor, so the count is read only at that point. A count above
	/// zero sets a timeout of that many seconds, and later SetCount calls do not affect an existing
	/// engine.
	/// </summary>
	private void AjustJintEngineOptions(Options options)
	{
		options.LocalTimeZone(TimeZoneInfo.Utc);
		if(0 < this.GetCounter().GetCount())
		{
			options.TimeoutInterval(TimeSpan.FromSeconds(this.GetCounter().GetCount()));
		}
	}
}

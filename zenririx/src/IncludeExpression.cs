/*
 * Runs a script expression that may first pull in external script files. Evaluate wraps the text
 * with a format template and reads include paths from its leading lines. Each path is fetched
 * through the loader from the arguments and executed in the same engine, so the included
 * definitions exist before the main script runs with placeholders bound as variables.
 */
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.ExpressionTypes;
using System;
using System.Collections.Generic;
using System.IO;

sealed class IncludeExpression : PlaceholderExpressionBase
{
	public IncludeExpression(string originalString) : base(originalString) { }

	public override object Evaluate(IEvaluateExpressionArguments evaluateExpressionArguments)
	{
		string result = string.Format(CommonConsts.CodeGetLoopNoEval, expressionText);

		foreach (string codeToLoad in ReadIncludePaths(expressionText))
		{
			// The loader is checked once per include path, so an expression with no includes needs
			// no loader.
			if(evaluateExpressionArguments.ExternalScriptLoader == null)
			{
				throw new Exception($"The loop at the expression \"Expression.{codeToLoad}\" that you want to access needs custom setup. Use \"HandledScripts\" solution " +
								 "or issue a custom loader class that implements IExternalScriptLoader interface");
			}

			string newJavaScript = evaluateExpressionArguments.ExternalScriptLoader.GetScriptCode(codeToLoad);
			// Code that is null or empty is skipped rather than executed.
			if (!string.IsNullOrEmpty(newJavaScript))
			{
				GetEngine().Execute2(newJavaScript);
			}
		}

		result = ReplacePlaceholders(result, evaluateExpressionArguments.Placeholders);
		object res = GetEngine().Execute2(result);
		res = ReplaceInValue(res, evaluateExpressionArguments.Placeholders);
		return res;
	}

	/// <summary>
	/// Scans lines in order, trimming leading '{' and spaces and skipping blank lines. The first
	/// line without the load-section marker ends the scan, so includes count only at the top of the
	/// text.
	/// </summary>
	protected string[] ReadIncludePaths(string expr)
	{
		List<string> findings = new List<string>();
		using (StringReader r = new StringReader(expr))
		{
			string line = null;

			while ((line = r.ReadLine()) != null)
			{
				line = line.TrimStart(new char[] { '{', ' ' });

				if (string.IsNullOrEmpty(line))
				{
					continue;
				}

				if (!line.StartsWith(CommonConsts.LoopExpressionLoadSection))
				{
					break;
				}

				var scriptId = ExtractOneTagFile(line);
				if (!string.IsNullOrEmpty(scriptId))
				{
					findings.Add(scriptId);
				}
			}
		}

		return findings.ToArray();
	}

	/// <summary>
	/// Returns the text between the first quote after the href marker, which itself must follow the
	/// script marker, and the next quote of either kind. For example, href='lib/a.js' gives
	/// lib/a.js. Any missing piece yields an empty string, which the caller drops.
	/// </summary>
	private string ExtractOneTagFile(string line)
	{
		string result = string.Empty;
		
		int startPrefix = line.IndexOf(ConstsLoopExpressions.LoopExpressionScript);
		if (-1 != startPrefix)
		{
			int startDelimiter = line.IndexOf(ConstsLoopExpressions.LoopExpressionScriptHrefAttribute, startPrefix);
			if (-1 != startDelimiter)
			{
				int startScriptPath = line.IndexOfAny(new char[] { '\"', '\'' }, startDelimiter);
				if (-1 != startScriptPath)
				{
					int endScriptPath = line.IndexOfAny(new char[] { '\"', '\'' }, startScriptPath + 1);
					if (-1 != endScriptPath)
					{
						result = line.Substring(startScriptPath + 1, endScriptPath - startScriptPath - 1);
					}
				}
			}
		}

		return result;
	}
}

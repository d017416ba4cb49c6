/*
 * Parses boolean expressions over operands of type T, written with !, & and |, plus parentheses.
 * Shunting-yard turns the string into postfix, and the postfix becomes a tree of IExpression
 * nodes. Trees and their parsed operands are cached per whitespace-stripped string.
 * EvaluateExpression parses a string, then walks the tree with the caller's evaluator and gathers
 * error flags. Parsing uses shared static buffers, so calls must not run concurrently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public static class LogicalExpressionParser<T>
{
	/// <summary>
	/// A later call with the same string reuses the tree built with the first call's
	/// dataParseFunction.
	/// </summary>
	private readonly static Dictionary<string, IExpression> expressionsCache = new Dictionary<string, IExpression>();
	private readonly static Dictionary<string, System.Collections.ICollection> expressionsDataCache = new Dictionary<string, System.Collections.ICollection>();
	/// <summary>
	/// Array order is the precedence used by OperatorToStack: a lower index binds tighter.
	/// </summary>
	private readonly static char[] searchOps = new char[] { '!', '&', '|', '(', ')' };
	/// <summary>
	/// Scratch buffers, cleared and reused on every parse that misses the cache.
	/// </summary>
	private readonly static List<string> postfixExpression = new List<string>();
	private readonly static Stack<char> operatorStack = new Stack<char>();
	private readonly static Stack<IExpression> expressionEvalStack = new Stack<IExpression>();

	public static bool EvaluateExpression(string evalString, Func<string, T> dataParseFunction, Func<T, LogicalExpressionEvalFunctionOutput> dataEvalFunction, out bool retValue)
	{
		using (TordeRelProfiling.Profile("LogicalExpressionParser.EvaluateExpression"))
		{
			bool wasError;
			// Blank input counts as true and reports success without parsing.
			if (string.IsNullOrWhiteSpace(evalString))
			{
				Debug.LogWarning("[LogicalExpressionParser] Empty evalString");
				retValue = true;
				return true;
			}

			IExpression expression = ParseExpression(evalString, dataParseFunction, out _);

			// An error from any operand evaluated makes the whole evaluation fail. Operands
			// skipped by short-circuiting never report.
			wasError = false;
			retValue = expression.Eval(x =>
			{
				var output = dataEvalFunction(x);
				wasError |= output.wasError;
				return output.retValue;
			});

			return !wasError;
		}
	}

	public static IExpression ParseExpression(string evalString, Func<string, T> dataParseFunction, out IEnumerable<T> parsedDataOutput)
	{
		using (TordeRelProfiling.Profile("LogicalExpressionParser.ParseExpression"))
		{
			//Remove spaces:
			using (TordeRelProfiling.Profile("LogicalExpressionParser.Regex"))
			{
				// "a & b" and "a&b" therefore share one cache entry, and operands cannot contain
				// spaces.
				evalString = new string(evalString.Where(c => !char.IsWhiteSpace(c)).ToArray());
			}

			//Use expression from cache
			if (expressionsCache.TryGetValue(evalString, out IExpression retValue))
			{
				// Stored as a non-generic ICollection, so it is cast back here.
				parsedDataOutput = (ICollection<T>)expressionsDataCache[evalString];
				return retValue;
			}

			//Create list data
			var retDataList = new List<T>();
			postfixExpression.Clear();
			operatorStack.Clear();

			//This is shunting yard implementation
			//https://en.wikipedia.org/wiki/Shunting-yard_algorithm

			//Build postfixExpression:
			int currentPos = 0;
			using (TordeRelProfiling.Profile("LogicalExpressionParser.while"))
			{
				while (true)
				{
					int foundOp = evalString.IndexOfAny(searchOps, currentPos);
					if (foundOp == -1)
					{
						// The rest is empty when the string ends in ")"; such empty tokens are
						// skipped at 453.
						postfixExpression.Add(evalString.Substring(currentPos)); //Grab rest					
						while (operatorStack.Count > 0)
						{
							postfixExpression.Add(operatorStack.Pop().ToString());
						}
						break;
					}

					//Add word before operator: 
					if (foundOp - currentPos > 0)
					{
						postfixExpression.Add(evalString.Substring(currentPos, foundOp - currentPos));
					}

					//Handle operator
					OperatorToStack(operatorStack, postfixExpression, evalString[foundOp]);
					// Example "a&(b|c)" gives the postfix a b c | "" &, which builds And(a, Or(b,
					// c)).
					currentPos = foundOp + 1;
				}
			}

			expressionEvalStack.Clear();
			using (TordeRelProfiling.Profile("LogicalExpressionParser.for"))
			{
				for (int i = 0; i < postfixExpression.Count; i++)
				{
					var cPost = postfixExpression[i];
					//Check if expression is not empty
					if (!string.IsNullOrWhiteSpace(cPost))
					{
						//Not a boolean condition -> do nothing
						if (!IsOperator(cPost))
						{
							// The parse function runs once per operand occurrence, so "a&a" parses
							// and lists a twice.
							var newExpression = new DataExp(dataParseFunction, cPost);
							expressionEvalStack.Push(newExpression);
							retDataList.Add(newExpression.evalData); //Add some sort of reference data
						}
						//Boolean condition
						else
						{
							// An unmatched "(" can reach here, and no case handles it, so it is
							// ignored.
							switch (cPost[0])
							{
								case '!':
									{
										var d1 = expressionEvalStack.Pop();
										expressionEvalStack.Push(new NotExp() { d1 = d1 });
										break;
									}
								case '&':
									{
										// The right operand is on top, so d2 pops first and the
										// text's operand order is kept.
										var d2 = expressionEvalStack.Pop();
										var d1 = expressionEvalStack.Pop();
										expressionEvalStack.Push(new AndExp() { d1 = d1, d2 = d2 });
										break;
									}
								case '|':
									{
										var d2 = expressionEvalStack.Pop();
										var d1 = expressionEvalStack.Pop();
										expressionEvalStack.Push(new OrExp() { d1 = d1, d2 = d2 });
										break;
									}
							}
						}
					}
				}
			}

			// Input with too few operands, such as "a&", makes Stack.Pop throw
			// InvalidOperationException before anything is cached.
			retValue = expressionEvalStack.Pop();

			//Add expression to cache for future usages
			expressionsCache.Add(evalString, retValue);
			expressionsDataCache.Add(evalString, retDataList);

			parsedDataOutput = retDataList;
			return retValue;
		}

	}

	/// <summary>
	/// Strips whitespace and pads operators for display: "(a|b)&amp;!c" becomes " ( a || b )
	/// &amp;&amp; !c".
	/// </summary>
	public static string Beautify(string s)
	{
		s = new string(s.Where(c => !char.IsWhiteSpace(c)).ToArray());
		return s.Replace("&", " && ").Replace("|", " || ").Replace("(", " ( ").Replace(")", " ) ");
	}

	/// <summary>
	/// Also true for "(" and ")".
	/// </summary>
	private static bool IsOperator(string s)
	{
		return s.Length == 1 && Array.IndexOf(searchOps, s[0]) != -1;
	}

	private static void OperatorToStack(Stack<char> operatorStack, List<string> postfixExpression, char operatorToAdd)
	{
		switch (operatorToAdd)
		{
			case '(':
				operatorStack.Push(operatorToAdd);
				break;

			case ')':
				// An unmatched ")" empties the stack, and Pop then throws
				// InvalidOperationException.
				while (true)
				{
					var cOperator = operatorStack.Pop().ToString();
					if (cOperator == "(")
					{
						break;
					}
					postfixExpression.Add(cOperator);
				}
				break;

			default:
				// A lower index in searchOps binds tighter. A new & pops stacked ! and &, while |
				// pops !, & and |, so "!a&b" means (!a)&b and "a|b&c" means a|(b&c). A new ! pops
				// nothing, as its operand is still to come. None pops past "(".
				while (operatorToAdd != '!' && operatorStack.Count > 0 && Array.IndexOf(searchOps, operatorStack.Peek()) <= Array.IndexOf(searchOps, operatorToAdd))
				{
					postfixExpression.Add(operatorStack.Pop().ToString());
				}

				operatorStack.Push(operatorToAdd);
				break;
		}
	}

	public interface IExpression
	{
		bool Eval(Predicate<T> predicate);
	}

	private struct AndExp : IExpression
	{
		public IExpression d1, d2;

		public bool Eval(Predicate<T> predicate)
		{
			// && short-circuits, so d2's operands are never passed to the predicate when d1 is
			// false; || does the same when d1 is true.
			return d1.Eval(predicate) && d2.Eval(predicate);
		}
	}

	private struct OrExp : IExpression
	{
		public IExpression d1, d2;

		public bool Eval(Predicate<T> predicate)
		{
			return d1.Eval(predicate) || d2.Eval(predicate);
		}
	}

	private struct NotExp : IExpression
	{
		public IExpression d1;

		public bool Eval(Predicate<T> predicate)
		{
			return !d1.Eval(predicate);
		}
	}

	private struct DataExp : IExpression
	{
		internal T evalData;

		public bool Eval(Predicate<T> predicate)
		{
			return predicate(evalData);
		}

		public DataExp(Func<string, T> parseFunction, string evalString)
		{
			// The operand is parsed once, at build time, not on each evaluation.
			evalData = parseFunction(evalString);
		}
	}
}

// Stand-in for the Oracle client: rewrites the Oracle grammar PostgreSQL lacks before the SQL is sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>Rewrites (+) outer joins, bare sysdate, rownum in a select list and a standalone '' (NULL); keeps all else.</summary>
    internal static class OracleSqlRewriter
    {
        /// <summary>One lexical token: its kind and its exact text.</summary>
        private sealed record Token(string Kind, string Text)
        {
            internal string Word => Kind == "id" ? Text.ToLowerInvariant() : null;
        }

        private static readonly string[] maKinds = { "ws", "str", "qid", "outer", "id", "num", "op", "other" };

        private static readonly Regex moToken = new Regex(
            @"(?<ws>\s+)|(?<str>'[^']*(?:''[^']*)*')|(?<qid>""[^""]*"")|(?<outer>\(\s*\+\s*\))" +
            @"|(?<id>[A-Za-z_][A-Za-z0-9_$#]*)|(?<num>\d+(?:\.\d+)?)|(?<op><>|!=|>=|<=|\|\||[(),.;=<>+\-*/])|(?<other>.)",
            RegexOptions.Singleline);

        /// <summary>Returns the SQL with the Oracle-only grammar rewritten.</summary>
        internal static string Rewrite(string tcSql)
        {
            if (string.IsNullOrEmpty(tcSql))
            {
                return tcSql;
            }
            List<Token> laTokens = moToken.Matches(tcSql)
                .Select(loMatch => new Token(maKinds.First(lcKind => loMatch.Groups[lcKind].Success), loMatch.Value)).ToList();
            // A standalone '' becomes NULL, as Oracle reads an empty string. However, PostgreSQL's
            // || gives NULL when either side is NULL, while Oracle's skips a NULL operand, so 'A'
            // || '' yields 'A' on Oracle but NULL here.
            laTokens = laTokens.Select((loToken, lnI) => loToken.Kind == "str" && loToken.Text == "''" ? new Token("id", "NULL")
                : loToken.Word == "sysdate" && !IsQualified(laTokens, lnI) && TextAt(laTokens, Sig(laTokens, lnI, 1)) != "("
                    ? new Token("other", "oracle.sysdate()") : loToken).ToList();
            return Concat(RewriteQuery(laTokens));
        }

        /// <summary>Rewrites each arm of UNION [ALL] / INTERSECT / MINUS (MINUS becomes EXCEPT).</summary>
        private static List<Token> RewriteQuery(List<Token> taTokens)
        {
            List<Token> laOut = new List<Token>();
            int lnOperator = -1;
            foreach (List<Token> laArm in Split(taTokens, lnI => taTokens[lnI].Word is "union" or "intersect" or "minus" or "except"
                && !IsQualified(taTokens, lnI)))
            {
                if (lnOperator >= 0)
                {
                    laOut.Add(taTokens[lnOperator].Word == "minus" ? new Token("id", "except") : taTokens[lnOperator]);
                }
                laOut.AddRange(RewriteBlock(laArm));
                lnOperator += laArm.Count + 1;
            }
            return laOut;
        }

        /// <summary>Rewrites the contents of every parenthesis (subqueries, and subqueries nested deeper).</summary>
        private static List<Token> RewriteNested(List<Token> taTokens)
        {
            List<Token> laOut = new List<Token>();
            for (int lnI = 0; lnI < taTokens.Count; lnI++)
            {
                int lnClose = taTokens[lnI].Text == "(" ? Close(taTokens, lnI) : -1;
                laOut.AddRange(lnClose < 0 ? taTokens.GetRange(lnI, 1)
                    : RewriteQuery(taTokens.GetRange(lnI + 1, lnClose - lnI - 1)).Prepend(taTokens[lnI]).Append(taTokens[lnClose]));
                lnI = Math.Max(lnI, lnClose);
            }
            return laOut;
        }

        /// <summary>Rewrites one SELECT block: its subqueries, rownum in its select list, its (+) joins.</summary>
        private static List<Token> RewriteBlock(List<Token> taTokens)
        {
            List<Token> laTokens = RewriteNested(taTokens);
            int lnSelect = Sig(laTokens, -1, 1);
            lnSelect = WordAt(laTokens, lnSelect) is "all" or "distinct" ? Sig(laTokens, lnSelect, 1) : lnSelect;   // after UNION
            lnSelect = WordAt(laTokens, lnSelect) == "with" ? TopIndex(laTokens, lnSelect + 1, "select") : lnSelect;   // after WITH x AS (..)
            if (WordAt(laTokens, lnSelect) != "select")
            {
                return laTokens;
            }
            int lnFrom = TopIndex(laTokens, lnSelect + 1, "from");
            foreach (int lnI in Own(laTokens, lnSelect + 1, lnFrom < 0 ? laTokens.Count : lnFrom))
            {
                // Only a rownum in the select list is replaced. A rownum in WHERE, such as a row
                // limit, is sent as written; PostgreSQL has no such pseudo-column, so unless a
                // table has a column of that name the query fails here where Oracle runs it.
                if (laTokens[lnI].Word == "rownum" && !IsQualified(laTokens, lnI))
                {
                    laTokens[lnI] = new Token("other", "row_number() over ()");
                }
            }
            int lnWhere = lnFrom < 0 ? -1 : TopIndex(laTokens, lnFrom + 1, "where");
            int lnEnd = lnWhere < 0 ? -1 : TopIndex(laTokens, lnWhere + 1, "group by", "order by", "having", "connect by", "start with");
            lnEnd = lnEnd < 0 ? laTokens.Count : lnEnd;
            string lcJoins = lnWhere < 0 ? null : Joins(laTokens.GetRange(lnFrom + 1, lnWhere - lnFrom - 1),
                laTokens.GetRange(lnWhere + 1, lnEnd - lnWhere - 1), laTokens[lnWhere].Text);
            return lcJoins == null ? laTokens : laTokens.Take(lnFrom + 1).Append(new Token("other", lcJoins)).Concat(laTokens.Skip(lnEnd)).ToList();
        }

        /// <summary>A comma FROM list and a WHERE with (+) as " base CROSS JOIN .. LEFT JOIN opt ON .. WHERE rest "; null if not.</summary>
        private static string Joins(List<Token> taFrom, List<Token> taWhere, string tcWhere)
        {
            List<List<Token>> laParts = new List<List<Token>>();
            if (Marks(taWhere).Count == 0 || TopIndex(taFrom, 0, "join", "on") >= 0 || !Conjuncts(taWhere, laParts))
            {
                return null;
            }
            List<(string Alias, string Text)> laItems = Split(taFrom, lnI => taFrom[lnI].Text == ",")
                .Select(laItem => (Name(laItem, Sig(laItem, laItem.Count, -1)) ?? "", Concat(laItem).Trim())).ToList();
            HashSet<string> laAliases = new HashSet<string>(laItems.Select(loItem => loItem.Alias));
            Dictionary<string, (List<string> On, HashSet<string> Deps)> loOptional = new Dictionary<string, (List<string>, HashSet<string>)>();
            List<string> laKeep = new List<string>();
            foreach (List<Token> laPart in laParts)
            {
                List<int> laMarks = Marks(laPart);
                // the alias qualifying the (+) columns: <alias> . <column> (+)
                List<string> laQualifiers = laMarks.Select(lnMark => Sig(laPart, lnMark, -1))
                    .Select(lnColumn => Name(laPart, lnColumn) != null && TextAt(laPart, Sig(laPart, lnColumn, -1)) == "."
                        ? Name(laPart, Sig(laPart, Sig(laPart, lnColumn, -1), -1)) : null).Distinct().ToList();
                if (laMarks.Count == 0)
                {
                    laKeep.Add(Concat(laPart).Trim());
                    continue;
                }
                string lcAlias = laQualifiers[0];
                // A (+) on a column with no alias before it, which Oracle resolves from the FROM
                // list, gives null here. The whole block then keeps its (+) markers, which
                // PostgreSQL rejects as a syntax error.
                if (laQualifiers.Count != 1 || lcAlias == null || !laAliases.Contains(lcAlias))
                {
                    return null;
                }
                loOptional.TryAdd(lcAlias, (new List<string>(), new HashSet<string>()));
                StringBuilder loText = new StringBuilder();
                for (int lnI = 0; lnI < laPart.Count; lnI++)
                {
                    string lcName = Name(laPart, lnI);
                    if (lcName != null && lcName != lcAlias && laAliases.Contains(lcName) && TextAt(laPart, lnI + 1) == "." && !IsQualified(laPart, lnI))
                    {
                        loOptional[lcAlias].Deps.Add(lcName);
                    }
                    if (!laMarks.Contains(lnI) && !(laPart[lnI].Kind == "ws" && laMarks.Contains(lnI + 1)))
                    {
                        loText.Append(laPart[lnI].Text);
                    }
                }
                loOptional[lcAlias].On.Add(loText.ToString().Trim());
            }
            // No table left to preserve (e.g. a one-table correlated subquery): (+) against constants is a plain filter.
            if (laItems.All(loItem => loOptional.ContainsKey(loItem.Alias)))
            {
                foreach (string lcAlias in loOptional.Keys.Where(lcKey => loOptional[lcKey].Deps.Count == 0).ToList())
                {
                    laKeep.AddRange(loOptional[lcAlias].On);
                    loOptional.Remove(lcAlias);
                }
            }
            List<(string Alias, string Text)> laBase = laItems.Where(loItem => !loOptional.ContainsKey(loItem.Alias)).ToList();
            List<(string Alias, string Text)> laPending = laItems.Where(loItem => loOptional.ContainsKey(loItem.Alias)).ToList();
            HashSet<string> laPlaced = new HashSet<string>(laBase.Select(loItem => loItem.Alias));
            StringBuilder loSql = new StringBuilder(" " + string.Join(" CROSS JOIN ", laBase.Select(loItem => loItem.Text)));
            while (laPending.Count > 0)
            {
                int lnNext = laPending.FindIndex(loItem => loOptional[loItem.Alias].Deps.IsSubsetOf(laPlaced));
                if (lnNext < 0 || laBase.Count == 0)
                {
                    return null;
                }
                loSql.Append(" LEFT JOIN " + laPending[lnNext].Text + " ON " + string.Join(" AND ", loOptional[laPending[lnNext].Alias].On));
                laPlaced.Add(laPending[lnNext].Alias);
                laPending.RemoveAt(lnNext);
            }
            return loSql.Append(laKeep.Count > 0 ? " " + tcWhere + " " + string.Join(" AND ", laKeep) + " " : " ").ToString();
        }

        /// <summary>Splits a WHERE at top-level ANDs (not BETWEEN's, unwrapping parenthesised (+) terms); false on a top-level OR.</summary>
        private static bool Conjuncts(List<Token> taTokens, List<List<Token>> taOut)
        {
            int lnCase = 0;
            bool llBetween = false, llOr = false;
            List<List<Token>> laParts = Split(taTokens, lnI =>
            {
                string lcWord = taTokens[lnI].Word;
                lnCase += lcWord == "case" ? 1 : lcWord == "end" ? -1 : 0;
                llOr |= lnCase == 0 && lcWord == "or";
                bool llAnd = lnCase == 0 && lcWord == "and" && !llBetween;
                llBetween = lnCase == 0 && (lcWord == "between" || (llBetween && lcWord != "and"));
                return llAnd;
            });
            foreach (List<Token> laPart in laParts)
            {
                int lnFirst = Sig(laPart, -1, 1), lnLast = Sig(laPart, laPart.Count, -1);
                if (lnFirst >= 0 && laPart[lnFirst].Text == "(" && !IsSubquery(laPart, lnFirst) && Close(laPart, lnFirst) == lnLast
                    && Marks(laPart).Count > 0)
                {
                    llOr |= !Conjuncts(laPart.GetRange(lnFirst + 1, lnLast - lnFirst - 1), taOut);
                }
                else if (lnFirst >= 0)
                {
                    taOut.Add(laPart);
                }
            }
            return !llOr;
        }

        /// <summary>Splits the tokens at the depth-0 tokens tfSeparator accepts (it sees only depth-0 indexes).</summary>
        private static List<List<Token>> Split(List<Token> taTokens, Func<int, bool> tfSeparator)
        {
            List<List<Token>> laParts = new List<List<Token>>();
            for (int lnI = 0, lnStart = 0, lnDepth = 0; lnI <= taTokens.Count; lnI++)
            {
                lnDepth += lnI < taTokens.Count ? Step(taTokens[lnI]) : 0;
                if (lnI == taTokens.Count || (lnDepth == 0 && tfSeparator(lnI)))
                {
                    laParts.Add(taTokens.GetRange(lnStart, lnI - lnStart));
                    lnStart = lnI + 1;
                }
            }
            return laParts;
        }

        /// <summary>Indexes from tnStart to tnEnd, skipping parenthesised subqueries.</summary>
        private static IEnumerable<int> Own(List<Token> taTokens, int tnStart, int tnEnd)
        {
            for (int lnI = tnStart; lnI < tnEnd; lnI++)
            {
                if (IsSubquery(taTokens, lnI))
                {
                    lnI = Close(taTokens, lnI) < 0 ? tnEnd : Close(taTokens, lnI);
                    continue;
                }
                yield return lnI;
            }
        }

        /// <summary>Indexes of the (+) markers of this block (not those inside a subquery).</summary>
        private static List<int> Marks(List<Token> taTokens) =>
            Own(taTokens, 0, taTokens.Count).Where(lnI => taTokens[lnI].Kind == "outer").ToList();

        /// <summary>Index of the first depth-0 keyword (one word, or two like "group by") from tnStart; -1 if none.</summary>
        private static int TopIndex(List<Token> taTokens, int tnStart, params string[] taKeywords)
        {
            List<Token> laRest = taTokens.GetRange(tnStart, taTokens.Count - tnStart);
            int lnIndex = tnStart + Split(laRest, lnI => !IsQualified(laRest, lnI) && taKeywords.Select(lcKeyword => lcKeyword.Split(' '))
                .Any(laWords => laWords[0] == laRest[lnI].Word && (laWords.Length == 1 || laWords[1] == WordAt(laRest, Sig(laRest, lnI, 1)))))[0].Count;
            return lnIndex < taTokens.Count ? lnIndex : -1;
        }

        /// <summary>Index of the ')' matching the '(' at tnOpen; -1 if unbalanced.</summary>
        private static int Close(List<Token> taTokens, int tnOpen)
        {
            for (int lnI = tnOpen, lnDepth = 0; lnI < taTokens.Count; lnI++)
            {
                lnDepth += Step(taTokens[lnI]);
                if (lnDepth == 0)
                {
                    return lnI;
                }
            }
            return -1;
        }

        /// <summary>Index of the next (tnDirection 1) or previous (-1) token that is not whitespace; -1 if none.</summary>
        private static int Sig(List<Token> taTokens, int tnIndex, int tnDirection)
        {
            for (int lnI = tnIndex + tnDirection; lnI >= 0 && lnI < taTokens.Count; lnI += tnDirection)
            {
                if (taTokens[lnI].Kind != "ws")
                {
                    return lnI;
                }
            }
            return -1;
        }

        private static bool IsSubquery(List<Token> taTokens, int tnIndex) =>
            taTokens[tnIndex].Text == "(" && WordAt(taTokens, Sig(taTokens, tnIndex, 1)) == "select";

        /// <summary>True when the token follows '.' or ':' (a qualified name or a bind variable).</summary>
        private static bool IsQualified(List<Token> taTokens, int tnIndex) => TextAt(taTokens, Sig(taTokens, tnIndex, -1)) is "." or ":";

        /// <summary>Case-insensitive name of an identifier token (quotes dropped); null for any other token.</summary>
        private static string Name(List<Token> taTokens, int tnIndex) =>
            WordAt(taTokens, tnIndex) ?? (TextAt(taTokens, tnIndex).StartsWith('"') ? TextAt(taTokens, tnIndex).Trim('"').ToLowerInvariant() : null);

        private static string TextAt(List<Token> taTokens, int tnIndex) => tnIndex >= 0 && tnIndex < taTokens.Count ? taTokens[tnIndex].Text : "";

        private static string WordAt(List<Token> taTokens, int tnIndex) => tnIndex >= 0 && tnIndex < taTokens.Count ? taTokens[tnIndex].Word : null;

        private static int Step(Token toToken) => toToken.Text == "(" ? 1 : toToken.Text == ")" ? -1 : 0;

        private static string Concat(List<Token> taTokens) => string.Concat(taTokens.Select(loToken => loToken.Text));
    }
}

/*
 * Turns filter text typed for one patch attribute into an SQL fragment over PatchAttributeInstance
 * rows. Assigning FilterExpression stores the text and at once rebuilds SqlFilterExpression from
 * the attribute's Type, Id, SqlColumnValue and UseDomainValues. The attribute, given to the
 * constructor, must therefore be set before the first non-null assignment.
 * GetAttributeSQLPredicate chooses the parsing by attribute type, and SplitOperator removes a
 * leading comparison operator from date, float and integer text. CompositeSearchFilter only holds
 * a list of these filters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using UniversalPatchFinder.model;
using UPFPlugin;

namespace UniversalPatchFinder.TagManager
{
    public class CompositeAttributeFilter
    {
        PatchAttribute patchAttribute = null;
        List<PatchAttributeDomainValue> domainValues = new List<PatchAttributeDomainValue>();
	    String filterExpression;
        String sqlFilterExpression;

        public PatchAttribute PatchAttribute
        {
            get { return patchAttribute; }
            set { patchAttribute = value; }
        }

      
	    public List<PatchAttributeDomainValue> DomainValues
        {
            get { return this.domainValues; }
            set { this.domainValues = value; }
        }


        public string FilterExpression
        {
            get
            {
                return filterExpression;
            }

            set
            {
                // The text is stored before the SQL is rebuilt. A value that cannot be parsed
                // raises its exception out of this setter while the new text is already kept.
                filterExpression = value;
                UpdateSqlFilterExpression();
            }
        }

        /// <summary>
        /// Every later non-null FilterExpression assignment dereferences this attribute.
        /// </summary>
        public CompositeAttributeFilter(PatchAttribute patchAttribute)
        {
            this.patchAttribute = patchAttribute;
        }

        /// <summary>
        /// Builds the comparison for the attribute's type. Types not covered by the switch return
        /// null, and concatenating null adds nothing to the caller's string.
        /// </summary>
        string GetAttributeSQLPredicate()
        {
            string sqlPredicate = null;

            string strOp; string strArg;
            string longOp; string longStr; long longArg;
            string floatOp; string floatStr; float floatArg;
            string boolArg = null;
            
            switch (patchAttribute.Type)
            {
                
                case AttributeType.DATE:
                    // Four date layouts are tried in order: year-first with time, year-first day
                    // only, day-first with time, day-first day only.
                    SplitOperator(filterExpression, out strOp, out strArg);
                    try
                    {
                        DateTime dateArg = DateTime.ParseExact(strArg, "yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                        // Dates are compared as Windows file-time numbers (100-nanosecond ticks
                        // since 1601), so the column is expected to hold that form.
                        sqlPredicate = "( " + patchAttribute.SqlColumnValue + " " + strOp + " " + dateArg.ToFileTimeUtc().ToString() + ")";
                    }
                    catch (FormatException)
                    {
                        try
                        {
                            DateTime dateArg = DateTime.ParseExact(strArg, "yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture);
                            DateTime dateArgEnd;

                            // A day-only "=" matches the whole day. For example, "=" with a date
                            // gives the half-open range from that midnight up to, but not
                            // including, the midnight 24 hours later.
                            if (strOp == "=")
                            {
                                dateArgEnd = dateArg.AddHours(24d);

                                sqlPredicate = "( PatchAttributeInstance.AttributeId = " + patchAttribute.Id + " AND " +  patchAttribute.SqlColumnValue + " >= " + dateArg.ToFileTimeUtc().ToString() + " AND " + patchAttribute.SqlColumnValue + " < " + dateArgEnd.ToFileTimeUtc().ToString() + ")";
                            }
                            else if (strOp == "!=")
                            {
                                // "!=" with a day-only value matches everything before that
                                // midnight or at or after the next one.
                                dateArgEnd = dateArg.AddHours(24d);

                                sqlPredicate = "( PatchAttributeInstance.AttributeId = " + patchAttribute.Id + " AND (" + patchAttribute.SqlColumnValue + " < " + dateArg.ToFileTimeUtc().ToString() + " OR " + patchAttribute.SqlColumnValue + " >= " + dateArgEnd.ToFileTimeUtc().ToString() + "))";
                            }
                            else
                            {
                                // Other operators compare against the midnight that starts the
                                // day. So ">" includes later times on that same day, and "<"
                                // excludes the whole day.
                                sqlPredicate = "( PatchAttributeInstance.AttributeId = " + patchAttribute.Id + " AND " + patchAttribute.SqlColumnValue + " " + strOp + " " + dateArg.ToFileTimeUtc().ToString() + ")";
                            }
                        }
                        catch (FormatException)
                        {
                            try
                            {
                                DateTime dateArg = DateTime.ParseExact(strArg, "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                sqlPredicate = "( " + patchAttribute.SqlColumnValue + " " + strOp + " " + dateArg.ToFileTimeUtc().ToString() + ")";
                            }
                            catch (FormatException)
                            {
                                try
                                {
                                    DateTime dateArg = DateTime.ParseExact(strArg, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                                    DateTime dateArgEnd;
                                    if (strOp == "=")
                                    {
                                        dateArgEnd = dateArg.AddHours(24d);
                                        sqlPredicate = "( " + patchAttribute.SqlColumnValue + " >= " + dateArg.ToFileTimeUtc().ToString() + " AND " + patchAttribute.SqlColumnValue + " < " + dateArgEnd.ToFileTimeUtc().ToString() + ")";
                                    }
                                    else if (strOp == "!=")
                                    {
                                        dateArgEnd = dateArg.AddHours(24d);

                                        sqlPredicate = "( " + patchAttribute.SqlColumnValue + " < " + dateArg.ToFileTimeUtc().ToString() + " OR " + patchAttribute.SqlColumnValue + " >= " + dateArgEnd.ToFileTimeUtc().ToString() + ")";
                                    }
                                    else
                                    {
                                        sqlPredicate = patchAttribute.SqlColumnValue + " " + strOp + " " + dateArg.ToFileTimeUtc().ToString();
                                    }
                                }
                                catch (FormatException)
                                {
                                    // If none of the four layouts match, the FormatException from
                                    // the last attempt goes to the caller.
                                    throw;
                                }
                            }
                        }
                    }
                    break;

                case AttributeType.BOOL:

                    // The text is lowercased, so "YES", "Y" and "True" all map to 1. No operator
                    // prefix is accepted: ">1" reaches the throw below.
                    boolArg = filterExpression.ToLower();
                    if (boolArg == "true" || boolArg == "yes" || boolArg == "y")
                    {
                        boolArg = "1";
                    }
                    else if (boolArg == "false" || boolArg == "no" || boolArg == "n")
                    {
                        boolArg = "0";
                    }
                    else if (boolArg != "0" && boolArg != "1")
                    {
                        throw new FormatException();
                    }

                    sqlPredicate = patchAttribute.SqlColumnValue + " = " + boolArg;
                    break;

                case AttributeType.STRING:
                    // Substring match: single quotes are doubled, so the text it's becomes LIKE
                    // '%it''s%'.
                    sqlPredicate = patchAttribute.SqlColumnValue  + " LIKE '%" + filterExpression.Replace("'", "''") + "%'";
                    break;

               
                case AttributeType.FLOAT:
                    SplitOperator(filterExpression, out floatOp, out floatStr);
                    // A comma is read as the decimal point, so ">=2,5" becomes ">= 2.5". The
                    // invariant culture keeps the written literal using a dot.
                    floatArg = float.Parse(floatStr.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    sqlPredicate = patchAttribute.SqlColumnValue + " " + floatOp + " " + floatArg.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    break;

                case AttributeType.INT:
                    SplitOperator(filterExpression, out longOp, out longStr);
                    // After the comma is swapped for a dot, text such as "1,5" becomes "1.5",
                    // which long.Parse rejects with a FormatException.
                    longArg = long.Parse(longStr.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    sqlPredicate = patchAttribute.SqlColumnValue + " " + longOp + " " + longArg.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    break;
            }
            return sqlPredicate;
        }

        /// <summary>
        /// A null expression clears the SQL so the filter produces no fragment.
        /// </summary>
        void UpdateSqlFilterExpression()
        {
            if (filterExpression == null)
            {
                sqlFilterExpression = null;
                return;
            }

            if (patchAttribute.UseDomainValues)
            {
                // For attribute Id 7 this yields "( PatchAttributeInstance.AttributeId = 7 AND
                // PatchAttributeInstance.DomainValueId IN (SELECT PatchAttributeDomainValue.Id
                // FROM PatchAttributeDomainValue WHERE PatchAttributeDomainValue.AttributeId = 7
                // AND <predicate>))". The predicate then tests the domain values rather than the
                // instance rows.
                sqlFilterExpression = "( PatchAttributeInstance.AttributeId = " + patchAttribute.Id + " AND PatchAttributeInstance.DomainValueId IN (";

                sqlFilterExpression += "SELECT PatchAttributeDomainValue.Id FROM PatchAttributeDomainValue WHERE PatchAttributeDomainValue.AttributeId = " + patchAttribute.Id + " AND ";
                sqlFilterExpression += GetAttributeSQLPredicate();

                sqlFilterExpression += ")";

                // Closes the outer parenthesis opened at the start; the previous line closes the
                // IN list.
                sqlFilterExpression += ")\n";
            }
            else
            {
                // Without domain values the predicate applies directly to the instance row, joined
                // by AND to the attribute check.
                sqlFilterExpression = "PatchAttributeInstance.AttributeId = " + patchAttribute.Id + " AND ";
                sqlFilterExpression += GetAttributeSQLPredicate();
            }
        }

        /// <summary>
        /// The two-character operators come before "&gt;" and "&lt;". Otherwise "&gt;=5" would
        /// split as "&gt;" with the value "=5".
        /// </summary>
        void SplitOperator(string filterExpression, out string op, out string value)
        {
            string[] ops = { ">=" , "<=" , ">", "<", "=", "!=" };

            foreach (string operateurDeRecherche in ops)
            {
                if (filterExpression.StartsWith(operateurDeRecherche))
                {
                    op = operateurDeRecherche;
                    value = filterExpression.Substring(operateurDeRecherche.Length);
                    return;
                }
            }
            // With no recognised prefix, the whole text is the value and equality is assumed, so
            // "5" gives "=" and "5".
            op = "=";
            value = filterExpression;
        }

        /// <summary>
        /// A value assigned here lasts until the next FilterExpression assignment regenerates it.
        /// </summary>
        public string SqlFilterExpression
        {
            get{ return sqlFilterExpression;  }
            set{ sqlFilterExpression = value; }
        }
    }

    /// <summary>
    /// Holds the attribute filters chosen for one search. How they are combined is not decided
    /// here.
    /// </summary>
    public class CompositeSearchFilter
    {
        public List<CompositeAttributeFilter> SelectedValues
        {
            get { return selectedValues; }
            set { selectedValues = value; }
        }

        private List<CompositeAttributeFilter> selectedValues = new List<CompositeAttributeFilter>();

        public CompositeSearchFilter()
        {
        }
    }

}

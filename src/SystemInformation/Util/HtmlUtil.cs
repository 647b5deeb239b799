/*
 * Renders the hardware entries of a system-information result as an HTML table and writes it to a
 * file. writeHTML picks four columns by lambda expressions, and GetMyTable uses each expression
 * twice: once through GetName to read the member name for the header, and once compiled to read
 * each row's value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace SystemInformation.Util
{
    class HtmlUtil
    {
        string filepath;
        ISystemInformation_Res sysinfo;

        public HtmlUtil(string filepath, ISystemInformation_Res sysinfo)
        {
            this.filepath = filepath;
            this.sysinfo = sysinfo;
        }

        internal void writeHTML()
        {
           
            var list = sysinfo.toolMetaInfo.hardwareInfo.ToList();
            
            var table = GetMyTable(list,
                    x => x.Meta_Name, x => x.Sys_Specs, x => x.Mitarix_Specs, x => x.Status
                   );
            // Replaces any existing file at filepath with the complete table text.
            File.WriteAllText(filepath, table);
        }
        public string GetMyTable<T>(IEnumerable<T> list, params System.Linq.Expressions.Expression<Func<T, object>>[] fxns)
        {
            StringBuilder sb = new StringBuilder();
            // Append opening <TABLE>
            sb.Append("<TABLE>\n");
            // Append a header row
            sb.Append("<TR>\n");
            foreach (var exp in fxns)
            {
                sb.Append("<TH>");
                sb.Append(GetName(exp));
                sb.Append("</TH>");
            }
            sb.Append("</TR> <!-- HEADER -->\n");
            // Process each element T of IEnumerable<T>
            foreach (T p in list)
            {
                sb.Append("<TR>\n");
                // Cells follow the order of fxns, so they line up with the headers; each value is
                // appended in its string form, and a null value appends nothing.
                foreach (var exp in fxns)
                {
                    sb.Append("<TD>");
                    // Invoke functors from our expressions on object T
                    sb.Append(exp.Compile().Invoke(p));
                    sb.Append("</TD>");
                }
                sb.Append("</TR>\n");
            }
            sb.Append("</TABLE>");
            return sb.ToString();
        }
        string GetName<T>(System.Linq.Expressions.Expression<Func<T, object>> fxn)
        {
            // Expects a plain member access such as x.Status; any other lambda body makes this
            // cast throw InvalidCastException.
            var me = (System.Linq.Expressions.MemberExpression)fxn.Body;
            return (me.Member.Name);
        }
    }
}

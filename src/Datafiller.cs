/*
 * Fills placeholders in one text template, held in static fields, with values from several
 * sources. These are fixed tokens (a company name and the current date and time), literal
 * key/value pairs, an object's public fields read by reflection, and HTML tables built from a
 * DataTable. A caller first loads the template with InitByString or InitByFile, which also reset
 * the delimiters to "<%" and "%>". It may then call SetBrace, and then any number of Parse,
 * ParseDataTable or BarChartDataTable calls, each of which rewrites the shared content that
 * Content returns. Table rendering reads per-column ExtendedProperties ("Visible", "MergeCell",
 * "ColSplit"), and the paged variants turn the template into one copy per page. Because all state
 * is static, every caller in the process shares one template and one pair of delimiters.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Data;
using System.Net;

namespace CalraVia.Foundation
{
	public class Datafiller
	{
		/// <summary>
		/// The template being filled. It stays null until an Init method runs, and every Parse
		/// overload replaces it with a new string rather than editing it in place.
		/// </summary>
		private static string content;
		/// <summary>
		/// Left and right delimiters that GetKeyWord wraps around a name to form a token, e.g.
		/// "Now" becomes "&lt;%Now%&gt;" with the defaults.
		/// </summary>
		private static string leftBrace;
		private static string rightBrace;

		/// <summary>
		/// The private constructor means the class is used only through its static members.
		/// </summary>
		private Datafiller()
		{
		}

		public static string Content
		{
			get
			{
				return content;
			}
		}

		public static string LeftBrace
		{
			get
			{
				return leftBrace;
			}
		}

		public static string RightBrace
		{
			get
			{
				return rightBrace;
			}
		}

		/// <summary>
		/// Registering the code-pages provider lets Encoding.GetEncoding("gb2312") in
		/// GetFileContent resolve on .NET Core and later, where that encoding is not built in.
		/// </summary>
		static Datafiller()
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			leftBrace="<%";
			rightBrace="%>";
		}

		#region 替换内容前，设定左右边界
	
		/// <summary>
		/// This only affects tokens built after the call. Both Init methods put back "&lt;%" and
		/// "%&gt;", so SetBrace must be called after Init to take effect.
		/// </summary>
		public static void SetBrace(string left, string right)
		{
			leftBrace=left;
			rightBrace=right;
		}
		#endregion
	
		#region 处理替换内容
	    /// <summary>
		/// 通过文本处理替换
		/// </summary>
		/// <param name="text"></param>
		public static void InitByString(string text)
		{
			// Resetting the delimiters here discards any SetBrace call made before this method.
			leftBrace="<%";
			rightBrace="%>";

			// The text is stored as given. A null text leaves content null, and every Parse and
			// table method then does nothing.
			content = text;
		}
		/// <summary>
		/// 通过文件处理替换
		/// </summary>
		/// <param name="fileName"></param>
		public static void InitByFile(string fileName)
		{
			leftBrace="<%";
			rightBrace="%>";

			// A null, empty or missing path gives "" rather than null, so later calls still run
			// but find no tokens to replace.
			content = GetFileContent(fileName);
		}
		/// <summary>
		/// 替换Content中的特殊字段
		/// </summary>
		public static void Parse()
		{
			// Replaces four fixed tokens. Company gets a fixed company-name string, and Now,
			// CurrentDate and CurrentTime get the current culture's full, short-date and
			// short-time forms. Each token reads DateTime.Now separately, so their values can
			// differ by the time between reads.
			if (content != null)
			{
				string key;

				key = GetKeyWord("Company");
				if (content.IndexOf(key) >= 0)
					content = content.Replace(key,"示例信息技术有限公司");
				key = GetKeyWord("Now");
				if (content.IndexOf(key) >= 0)
					content = content.Replace(key,DateTime.Now.ToString());
				key = GetKeyWord("CurrentDate");
				if (content.IndexOf(key) >= 0)
					content = content.Replace(key,DateTime.Now.ToShortDateString());
				key = GetKeyWord("CurrentTime");
				if (content.IndexOf(key) >= 0)
					content = content.Replace(key,DateTime.Now.ToShortTimeString());
			}
		}

		/// <summary>
		/// 替换assignment.Key的值为assignment.Value
		/// </summary>
		/// <param name="dataAssignment"></param>
		public static void Parse(DataAssignment dataAssignment)
		{
			// Both key and value must be non-empty, so an empty Value leaves the key in the text.
			// The key is matched verbatim and is not passed through GetKeyWord, so the caller must
			// include any delimiters.
			if (content!=null && dataAssignment!=null && dataAssignment.Key!=null && dataAssignment.Value!=null && dataAssignment.Key.Length>0 && dataAssignment.Value.Length>0)
			{
				content = content.Replace(dataAssignment.Key,dataAssignment.Value);
			}
		}
	    /// <summary>
		/// 根据页面特殊标记进行替换
		/// </summary>
		/// <param name="dataAssignmentList"></param>
		public static void Parse(DataAssignmentList dataAssignmentList)
		{
			
			// Items are not checked one by one. A null or empty Key makes string.Replace throw.
			// Keys are applied in list order and matched verbatim, so a value that contains a
			// later key's text is itself replaced by that later pass.
			if (content!=null && dataAssignmentList != null)
			{
				foreach (DataAssignment dataAssignment in dataAssignmentList.DataAssignments)
					content = content.Replace(dataAssignment.Key,dataAssignment.Value);
			}
		}
		/// <summary>
		/// 用对象的公共字段替换内容的标记
		/// </summary>
		/// <param name="obj">字段定义的对象</param>
		public static void Parse(string prefix,object obj)
		{
			// The fixed tokens are filled first. Then each public field found by GetFields is
			// matched against a token named after the field, e.g. prefix "User" and field Name
			// give "<%User.Name%>". Properties are not read, only fields.
			if (content !=null && obj != null)
			{
				Parse();

				string sKey;

				FieldInfo[] infoList=obj.GetType().GetFields();
				foreach(FieldInfo info in infoList)
				{
					// A null or empty prefix means the token is the bare field name, without a
					// leading dot.
					if (prefix==null || prefix=="")
						sKey=GetKeyWord(info.Name);
					else
						sKey=GetKeyWord(prefix+"."+info.Name);
					if (content.IndexOf(sKey)>=0)
					{
						// The field value is read only when its token occurs. A null value leaves
						// the token in the text.
						object oValue=info.GetValue(obj);
						if (oValue!=null)
						{
							// A DateTime field is written with ToLongDateString, dropping the time
							// part. Every other value uses ToString.
							if(oValue.GetType().Equals(typeof(System.DateTime)))
								content=content.Replace(sKey,Convert.ToDateTime(oValue).ToLongDateString());
							else
								content=content.Replace(sKey,oValue.ToString());
						}
					}
				}
			}
		}

		/// <summary>
		/// 用对象的公共字段替换内容的标记
		/// </summary>
		/// <param name="obj">字段定义的对象</param>
		public static void Parse(string left,string right,string prefix,object obj)
		{
			// The new delimiters stay in force for every later call until SetBrace or an Init
			// method changes them.
			SetBrace(left,right);
			Parse(prefix,obj);
		}
		/// <summary>
		/// 生成柱状图
		/// </summary>
		/// <param name="isHeaderVisible">是否加表头</param>
		/// <param name="key">替换关键字</param>
		/// <param name="dataTable">数据表</param>
		/// <param name="footerFile">表尾文件</param>
		public static void BarChartDataTable(bool isHeaderVisible,string key,DataTable dataTable,string footerFile)
		{	
			// The key is wrapped by GetKeyWord and must occur in content. Every occurrence is then
			// replaced by the chart-style table, followed by the footer file's text.
			string tempKey;
			
			if (content != null && dataTable != null)
			{
				tempKey = GetKeyWord(key);

				if (content.IndexOf(tempKey) >= 0)
				{
					if (dataTable != null)
						content = BarChartDataTable(content,tempKey,isHeaderVisible,dataTable,footerFile);
				}
			}
		}

		/// <summary>
		/// 将传入的数据表转换为html格式代码并替换指定Key值
		/// </summary>
		/// <param name="key"></param>
		/// <param name="dataTable"></param>
		public static void ParseDataTable(bool isHeaderVisible,string key,DataTable dataTable)
		{			
			string tempKey;
			
			// A null table or a missing token leaves content unchanged, so an unfilled token stays
			// visible in the output.
			if (content != null && dataTable != null)
			{
				tempKey = GetKeyWord(key);

				if (content.IndexOf(tempKey) >= 0)
				{
					if (dataTable != null)
						content = ReplaceDataTable(content,tempKey,isHeaderVisible,dataTable);
				}
			}
		}
		/// <summary>
		/// Parse方法
		/// </summary>
		public static void ParseDataTable(bool isHeaderVisible,string key,DataTable dataTable,string footerFile)
		{			
			// Same as the overload above, except that the footer file's text is added after the
			// table.
			string tempKey;
			
			if (content != null && dataTable != null)
			{
				tempKey = GetKeyWord(key);

				if (content.IndexOf(tempKey) >= 0)
				{
					if (dataTable != null)
						content = ReplaceDataTable(content,tempKey,isHeaderVisible,dataTable,footerFile);
				}
			}
		}
		
		/// <summary>
		/// Parse方法
		/// </summary>
		public static void ParseDataTable(bool isHeaderVisible,string key,DataTable dataTable,int pageCount)
		{			
			// With rows present, content becomes a series of page blocks, each a full copy of the
			// template. With zero rows, content stays as it was and the token remains.
			string tempKey;
			
			if (content != null && dataTable != null)
			{
				tempKey = GetKeyWord(key);

				if (content.IndexOf(tempKey) >= 0)
				{
					if (dataTable != null)
						content = ReplaceDataTable(content,tempKey,isHeaderVisible,dataTable,pageCount);
				}
			}
		}
		
		/// <summary>
		/// Parse方法
		/// </summary>
		public static void ParseDataTable(bool isHeaderVisible,string key,DataTable dataTable,int pageCount,string footerFile)
		{			
			// Paged like the overload above, with the footer file added once, after the last page
			// only.
			string tempKey;
			
			if (content != null && dataTable != null)
			{
				tempKey = GetKeyWord(key);

				if (content.IndexOf(tempKey) >= 0)
				{
					if (dataTable != null)
						content = ReplaceDataTable(content,tempKey,isHeaderVisible,dataTable,pageCount,footerFile);
				}
			}
		}
		#endregion

		/// <summary>
		/// Reads the whole file as GB2312 text. A null, empty or missing path gives "" instead of
		/// an exception.
		/// </summary>
		private static string GetFileContent(string fileName)
		{
			if (fileName!=null && fileName.Length>0 &&File.Exists(fileName))
			{
				StreamReader sr = new StreamReader(fileName,Encoding.GetEncoding("gb2312"));
				string stemp = sr.ReadToEnd();
				sr.Close();
				return stemp;
			}
			else
				return "";
		}
		/// <summary>
		/// 获取左右边界Key字符串
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		private static string GetKeyWord(string key)
		{
			// A null key falls back to the Company name, so a null key passed to a table method
			// targets the Company token.
			if (key != null)
				return leftBrace+key+rightBrace;
			else
				return leftBrace+"Company"+rightBrace;
		}
		/// <summary>
		/// 单元格内容转换为html文本
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private static string HtmlCell(object value)
		{
			// Cell text is HTML-encoded after ToString. A DBNull cell becomes an empty string
			// because DBNull.ToString returns "".
			return WebUtility.HtmlEncode(value.ToString());
		}
		/// <summary>
		/// 转换数据表
		/// </summary>
		/// <param name="sourceString"></param>
		/// <param name="isHeaderVisible"></param>
		/// <param name="key"></param>
		/// <param name="dataTable"></param>
		/// <returns></returns>
		private static string ReplaceDataTable(string sourceString,string key,bool isHeaderVisible,DataTable dataTable)
		{	
			// The <table> opening tag and the header row are written only when isHeaderVisible is
			// true, and so is the closing tag below. With it false, the output is bare <tr> rows
			// that the template must itself place inside a table.
			if (dataTable != null)
			{
				string headString = "";
				// 判定合并单元
				int mergeRow;
				// 表头定义
				if (isHeaderVisible)
				{
					headString = "<table name='dataTable' width=100% cellPadding=0 cellSpacing=0  frame=box style='BORDER-COLLAPSE: collapse; FONT-SIZE: 13px;' bgColor=white borderColor=black>\r\n";
					headString += "<tr height='25' width=100% bgColor='#ffffff'>";
					for (int t=0;t<dataTable.Columns.Count;t++)
					{
						// A column with no "Visible" property is shown. Otherwise the stored value
						// goes through Convert.ToBoolean, so false or "false" hides the column in
						// both the header and the body.
						if (dataTable.Columns[t].ExtendedProperties["Visible"]==null || (dataTable.Columns[t].ExtendedProperties["Visible"]!=null && Convert.ToBoolean(dataTable.Columns[t].ExtendedProperties["Visible"])))
							headString+="<td height='30'><strong>"+dataTable.Columns[t].ColumnName+"</strong></td>";
					}
					headString+="</tr>\r\n";
				}

				// 循环数据行
				for (int j=0;j<dataTable.Rows.Count;j++)
				{
					headString+="<tr height='20' width=100% bgColor='#ffffff'>";
					for (int i=0;i<dataTable.Columns.Count;i++)
					{
						if (dataTable.Columns[i].ExtendedProperties["Visible"]==null || (dataTable.Columns[i].ExtendedProperties["Visible"]!=null && Convert.ToBoolean(dataTable.Columns[i].ExtendedProperties["Visible"])))
						{
							// Only string columns can merge. Cells of any other type always get
							// their own left-aligned cell.
							if (dataTable.Columns[i].DataType==Type.GetType("System.String"))
							{
								if (dataTable.Columns[i].ExtendedProperties["MergeCell"]==null || (dataTable.Columns[i].ExtendedProperties["MergeCell"]!=null && !Convert.ToBoolean(dataTable.Columns[i].ExtendedProperties["MergeCell"])))
								{
									headString+="<td height='20' align='left' >"+HtmlCell(dataTable.Rows[j][i])+"</td>";
								}
								else
								{
									// CountMergeRow returns 0 when the row above holds the same
									// text, and the cell is then left out because an earlier
									// rowspan covers it. For values A, A, B: row 0 gets rowspan 2,
									// row 1 gets no cell, and row 2 gets rowspan 1.
									mergeRow = CountMergeRow(dataTable,i,j,dataTable.Rows[j][i].ToString());
									if (mergeRow>0)
										headString+="<td height='20' align='left' rowspan='"+mergeRow.ToString()+"'>"+HtmlCell(dataTable.Rows[j][i])+"</td>";
								}

							}
							else
								headString+="<td height='20' align=left>"+HtmlCell(dataTable.Rows[j][i])+"</td>";							
						}
					}
					headString+="</tr>\r\n";
				}
				if (isHeaderVisible)
					headString += "</Table>\r\n";

				// string.Replace puts the same table at every place the token occurs.
				return sourceString.Replace(key,headString);
			}
			else
				return sourceString;
		}
		/// <summary>
		/// 转换数据表
		/// </summary>
		/// <param name="sourceString"></param>
		/// <param name="isHeaderVisible"></param>
		/// <param name="key"></param>
		/// <param name="dataTable"></param>
		/// <returns></returns>
		private static string ReplaceDataTable(string sourceString,string key,bool isHeaderVisible,DataTable dataTable,string footerFile)
		{	
			if (dataTable != null)
			{
				string headString = "";
				// 判定合并单元
				int mergeRow;
				// 表头定义
				if (isHeaderVisible)
				{
					headString = "<table name='dataTable' width=100% cellPadding=0 cellSpacing=0  frame=box style='BORDER-COLLAPSE: collapse; FONT-SIZE: 13px;' bgColor=white borderColor=black>\r\n";
					headString += "<tr height='25' width=100% bgColor='#ffffff'>";
					for (int t=0;t<dataTable.Columns.Count;t++)
					{
						if (dataTable.Columns[t].ExtendedProperties["Visible"]==null || (dataTable.Columns[t].ExtendedProperties["Visible"]!=null && Convert.ToBoolean(dataTable.Columns[t].ExtendedProperties["Visible"])))
							headString+="<td height='30'><strong>"+dataTable.Columns[t].ColumnName+"</strong></td>";
					}
					headString+="</tr>\r\n";
				}

				// 循环数据行
				for (int j=0;j<dataTable.Rows.Count;j++)
				{
					headString+="<tr height='20' width=100% bgColor='#ffffff'>";
					for (int i=0;i<dataTable.Columns.Count;i++)
					{
						if (dataTable.Columns[i].ExtendedProperties["Visible"]==null || (dataTable.Columns[i].ExtendedProperties["Visible"]!=null && Convert.ToBoolean(dataTable.Columns[i].ExtendedProperties["Visible"])))
						{
							if (dataTable.Columns[i].DataType==Type.GetType("System.String"))
							{
								if (dataTable.Columns[i].ExtendedProperties["MergeCell"]==null || (dataTable.Columns[i].ExtendedProperties["MergeCell"]!=null && !Convert.ToBoolean(dataTable.Columns[i].ExtendedProperties["MergeCell"])))
								{
									headString+="<td height='20' align='left' >"+HtmlCell(dataTable.Rows[j][i])+"</td>";
								}
								else
								{
									mergeRow = CountMergeRow(dataTable,i,j,dataTable.Rows[j][i].ToString());
									if (mergeRow>0)
										headString+="<td height='20' align='left' rowspan='"+mergeRow.ToString()+"'>"+HtmlCell(dataTable.Rows[j][i])+"</td>";
								}

							}
							else
								headString+="<td height='20' align=left>"+HtmlCell(dataTable.Rows[j][i])+"</td>";							
						}
					}
					headString+="</tr>\r\n";
				}
				if (isHeaderVisible)
					headString += "</Table>\r\n";
				// The footer is added even when the header and table tags are not written. A
				// missing footer file adds nothing.
				headString += GetFileContent(footerFile);

				return sourceString.Replace(key,headString);
			}
			else
				return sourceString;
		}
		/// <summary>
		/// 转换数据表
		/// </summary>
		/// <param name="sourceString"></param>
		/// <param name="isHeaderVisible"></param>
		/// <param name="key"></param>
		/// <param name="dataTable"></param>
		/// <returns></returns>
		private static string ReplaceDataTable(string sourceString,string key,bool isHeaderVisible,DataTable dataTable,int pageCount)
		{			
			// Unlike the unpaged overloads, zero rows returns the template untouched rather than
			// replacing the token with an empty table.
			if (dataTable != null && dataTable.Rows.Count>0)
			{
				string retString = "";
				// A zero or negative page size becomes int.MaxValue, so all rows fall on a single
				// page.
				if (pageCount<=0)
					pageCount = int.MaxValue;
				string headString = "";
				// 判定合并单元
				int mergeRow;
				// A page starts when j is a multiple of pageCount, and the buffer is reset then.
				// The previous page was already appended to retString when it closed.
				for (int j=0;j<dataTable.Rows.Count;j++)
				{
					// 表头定义
					if (j % pageCount == 0)
					{
						headString = "";
						if (isHeaderVisible)
						{
							headString = "<table name='dataTable' width=100% cellPadding=0 cellSpacing=0  frame=box style='BORDER-COLLAPSE: collapse; FONT-SIZE: 13px;' bgColor=white borderColor=black>\r\n";
							headString += "<tr height='25' width=100% bgColor='#ffffff'>";
							for (int t=0;t<dataTable.Columns.Count;t++)
							{
								if (dataTable.Columns[t].ExtendedProperties["Visible"]==null || (dataTable.Columns[t].ExtendedProperties["Visible"]!=null && Convert.ToBoolean(dataTable.Columns[t].ExtendedProperties["Visible"])))
									headString+="<td height='30'><strong>"+dataTable.Columns[t].ColumnName+"</strong></td>";
							}
							headString+="</tr>\r\n";
						}
					}
					// 循环数据行
					headString+="<tr height='20' width=100% bgColor='#ffffff'>";
					// Non-string cells are centred here, unlike the left alignment of the unpaged
					// overloads.
					for (int i=0;i<dataTable.Columns.Count;i++)
					{
						if (dataTable.Columns[i].ExtendedProperties["Visible"]==null || (dataTable.Columns[i].ExtendedProperties["Visible"]!=null && Convert.ToBoolean(dataTable.Columns[i].ExtendedProperties["Visible"])))
						{
							if (dataTable.Columns[i].DataType==Type.GetType("System.String"))
							{
								if (dataTable.Columns[i].ExtendedProperties["MergeCell"]==null || (dataTable.Columns[i].ExtendedProperties["MergeCell"]!=null && !Convert.ToBoolean(dataTable.Columns[i].ExtendedProperties["MergeCell"])))
								{
									headString+="<td height='20' align='left' >"+HtmlCell(dataTable.Rows[j][i])+"</td>";
								}
								else
								{
									// Merge runs are counted over the whole table, not per page,
									// so a run can begin on one page and continue onto the next.
									mergeRow = CountMergeRow(dataTable,i,j,dataTable.Rows[j][i].ToString());
									// When no rowspan cell is written, IsAddBlankCell decides
									// whether a row that continues a run from an earlier page gets
									// an empty cell of its own.
									if (mergeRow>0)
										headString+="<td height='20' align='left' rowspan='"+mergeRow.ToString()+"'>"+HtmlCell(dataTable.Rows[j][i])+"</td>";
									else
										if (IsAddBlankCell(dataTable,i,j,pageCount))
										headString+="<td height='20' align='left'></td>";
								}
							}
							else
								headString+="<td height='20' align=middle>"+HtmlCell(dataTable.Rows[j][i])+"</td>";
						}
					}
					headString+="</tr>\r\n";
					// 生成最后每页插入内容,并产生表格结尾
					if ((j+1) % pageCount == 0 || j+1==dataTable.Rows.Count)
					{
						// The footer row spans Columns.Count columns, hidden ones included, and
						// shows page n of m. For 25 rows and pageCount 10, pages close at j = 9,
						// 19 and 24, giving 9/10+1 = 1, 2 and 3 of (25-1)/10+1 = 3.
						headString+="<tr height='20' width=100% bgColor='#ffffff'><td align=right colspan='"+dataTable.Columns.Count.ToString()+"'>第"+(j/pageCount+1)+"/"+((dataTable.Rows.Count-1)/pageCount+1)+"页</td></tr>\r\n";
						if (isHeaderVisible)
							headString += "</Table>\r\n";
						// Each page is the whole template with the token replaced by that page's
						// table, so any text around the token repeats on every page.
						headString = sourceString.Replace(key,headString);
						// Only the first page has j below pageCount. Every later page gets
						// page-break-before so that it prints on a new sheet.
						if (j<pageCount)
							headString = "<div>\r\n" + headString+"</div>\r\n";
						else
							headString = "<div style='page-break-before: always'>\r\n" + headString+"</div>\r\n";

						retString += headString;
					}
				}
				// The return value is the concatenation of all the page blocks, which then
				// replaces content as a whole.
				return retString;
			}
			else
				return sourceString;
		}	
		/// <summary>
		/// 转换数据表
		/// </summary>
		/// <param name="sourceString"></param>
		/// <param name="isHeaderVisible"></param>
		/// <param name="key"></param>
		/// <param name="dataTable"></param>
		/// <returns></returns>
		private static string ReplaceDataTable(string sourceString,string key,bool isHeaderVisible,DataTable dataTable,int pageCount, string footerFile)
		{			
			if (dataTable != null && dataTable.Rows.Count>0)
			{
				string retString = "";
				if (pageCount<=0)
					pageCount = int.MaxValue;
				string headString = "";
				// 判定合并单元
				int mergeRow;
				for (int j=0;j<dataTable.Rows.Count;j++)
				{
					// 表头定义
					if (j % pageCount == 0)
					{
						headString = "";
						if (isHeaderVisible)
						{
							headString = "<table name='dataTable' width=100% cellPadding=0 cellSpacing=0  frame=box style='BORDER-COLLAPSE: collapse; FONT-SIZE: 13px;' bgColor=white borderColor=black>\r\n";
							headString += "<tr height='25' width=100% bgColor='#ffffff'>";
							for (int t=0;t<dataTable.Columns.Count;t++)
							{
								if (dataTable.Columns[t].ExtendedProperties["Visible"]==null || (dataTable.Columns[t].ExtendedProperties["Visible"]!=null && Convert.ToBoolean(dataTable.Columns[t].ExtendedProperties["Visible"])))
									headString+="<td height='30'><strong>"+dataTable.Columns[t].ColumnName+"</strong></td>";
							}
							headString+="</tr>\r\n";
						}
					}
					// 循环数据行
					headString+="<tr height='20' width=100% bgColor='#ffffff'>";
					// Same row logic as the overload above, except that non-string cells are
					// right-aligned.
					for (int i=0;i<dataTable.Columns.Count;i++)
					{
						if (dataTable.Columns[i].ExtendedProperties["Visible"]==null || (dataTable.Columns[i].ExtendedProperties["Visible"]!=null && Convert.ToBoolean(dataTable.Columns[i].ExtendedProperties["Visible"])))
						{
							if (dataTable.Columns[i].DataType==Type.GetType("System.String"))
							{
								if (dataTable.Columns[i].ExtendedProperties["MergeCell"]==null || (dataTable.Columns[i].ExtendedProperties["MergeCell"]!=null && !Convert.ToBoolean(dataTable.Columns[i].ExtendedProperties["MergeCell"])))
								{
									headString+="<td height='20' align='left' >"+HtmlCell(dataTable.Rows[j][i])+"</td>";
								}
								else
								{
									mergeRow = CountMergeRow(dataTable,i,j,dataTable.Rows[j][i].ToString());
									if (mergeRow>0)
										headString+="<td height='20' align='left' rowspan='"+mergeRow.ToString()+"'>"+HtmlCell(dataTable.Rows[j][i])+"</td>";
									else
										if (IsAddBlankCell(dataTable,i,j,pageCount))
											headString+="<td height='20' align='left'></td>";
								}
							}
							else
								headString+="<td height='20' align=right>"+HtmlCell(dataTable.Rows[j][i])+"</td>";
						}
					}
					headString+="</tr>\r\n";
					// 生成最后每页插入内容,并产生表格结尾
					if ((j+1) % pageCount == 0 || j+1==dataTable.Rows.Count)
					{
						headString+="<tr height='20' width=100% bgColor='#ffffff'><td align=right colspan='"+dataTable.Columns.Count.ToString()+"'>第"+(j/pageCount+1)+"/"+((dataTable.Rows.Count-1)/pageCount+1)+"页</td></tr>\r\n";
						if (isHeaderVisible)
							headString += "</Table>\r\n";
						headString = sourceString.Replace(key,headString);
						// The footer is added only after the last row's page, inside that page's
						// div.
						if (j+1==dataTable.Rows.Count)
							headString+=GetFileContent(footerFile);
						if (j<pageCount)
							headString = "<div>\r\n" + headString+"</div>\r\n";
						else
							headString = "<div style='page-break-before: always'>\r\n" + headString+"</div>\r\n";

						retString += headString;
					}
				}
				return retString;
			}
			else
				return sourceString;
		}
		/// <summary>
		/// 计算同类型字段合并数
		/// </summary>
		/// <param name="dataColumns"></param>
		/// <param name="index"></param>
		/// <param name="colSplit"></param>
		/// <param name="caption"></param>
		/// <returns></returns>
		private static int CountMergeCol(DataColumnCollection dataColumns,int index,string colSplit,string caption)
		{
			// Counts how many columns in a row, starting at index, share the caption prefix (the
			// text before colSplit). That count is the colspan of a group header. An index outside
			// the collection gives 0.
			if (index>=0 && index<dataColumns.Count)
			{
				string strTemp;
				string splitCaption;
				int i=0;
				
				// Only the prefix of the column before index is checked, using this column's
				// separator. The first column of the collection has no neighbour to check, so it
				// always starts a group.
				if (index>0 && dataColumns[index-1].Caption.IndexOf(colSplit)>=0)
					splitCaption = dataColumns[index-1].Caption.Substring(0,dataColumns[index-1].Caption.IndexOf(colSplit));
				else
					splitCaption = "";

				// A previous column with the same prefix means this column is inside a group
				// already written, so 0 tells the caller to write no header cell. With "|" and
				// captions "Sales|Q1", "Sales|Q2", "Cost|Q1", indexes 0, 1 and 2 give 2, 0 and 1.
				if (splitCaption.Equals(caption))
					return 0;
				else
				{
					for (int j=index;j<dataColumns.Count;j++)
					{
						// A column whose caption lacks colSplit is not in the group and ends it.
						if (dataColumns[j].Caption.IndexOf(colSplit)<0)
							return i;
						strTemp = dataColumns[j].Caption.Substring(0,dataColumns[j].Caption.IndexOf(colSplit));
						if (strTemp.Equals(caption))
							i++;
						else
							return i;
					}
					return i;
				}
			}
			else
				return 0;
		}
		/// <summary>
		/// 计算合并行
		/// </summary>
		/// <param name="dataTable"></param>
		/// <param name="colIndex"></param>
		/// <param name="rowIndex"></param>
		/// <param name="text"></param>
		/// <returns></returns>
		private static int CountMergeRow(DataTable dataTable,int colIndex,int rowIndex, string text)
		{
			// Returns how many rows from rowIndex downward hold the same text in colIndex, or 0
			// when the row above holds that text or the indexes are out of range. Comparison is on
			// ToString, so DBNull and "" count as equal.
			if (dataTable!=null && colIndex>=0 && colIndex<dataTable.Columns.Count && rowIndex>=0 && rowIndex<dataTable.Rows.Count)
			{
				string strTemp;
				// Row 0 has no row above, so "" stands in for it. An empty first value therefore
				// also gives 0.
				if (rowIndex>0)
					strTemp = dataTable.Rows[rowIndex-1][colIndex].ToString();
				else
					strTemp = "";

				if (strTemp.Equals(text))
					return 0;
				else
				{
					int i=0;
					// Counting stops at the first row with different text or at the end of the
					// table. This count becomes the rowspan.
					for (int j=rowIndex;j<dataTable.Rows.Count;j++)
					{
						if (dataTable.Rows[j][colIndex].ToString().Equals(text))
							i++;
						else
							return i;
					}
					return i;
				}
			}
			return 0;
		}
		/// <summary>
		/// 判定是否行列交叉处是否应该加空格
		/// </summary>
		/// <param name="dataTable"></param>
		/// <param name="colIndex"></param>
		/// <param name="rowIndex"></param>
		/// <param name="pageCount"></param>
		/// <returns></returns>
		private static bool IsAddBlankCell(DataTable dataTable,int colIndex,int rowIndex,int pageCount)
		{
			// Returns true when the cell's row continues, on its own page, a merge run that began
			// on an earlier page. Every row from the page's first row up to this one must hold the
			// same text.
			if (dataTable!=null && colIndex>=0 && colIndex<dataTable.Columns.Count && rowIndex>=0 && rowIndex<dataTable.Rows.Count)
			{
				string str = dataTable.Rows[rowIndex][colIndex].ToString();
				// The index of the page's first row, e.g. rowIndex 13 with pageCount 10 gives 10.
				int preRowIndex = (rowIndex/pageCount)*pageCount;
				// If the page's first row starts a new run, a rowspan cell was already written on
				// this page, so no blank cell is needed.
				if (CountMergeRow(dataTable,colIndex,preRowIndex,dataTable.Rows[preRowIndex][colIndex].ToString())>0)
					return false;
				for (int i=preRowIndex;i<rowIndex;i++)
				{
					if (!dataTable.Rows[i][colIndex].ToString().Equals(str))
						return false;
				}

				// Reached when every row from the page start to this row matches, including the
				// page's first row itself, for which the loop does not run.
				return true;
			}
			return false;
		}
		/// <summary>
		/// Renders a chart-style table in which column 0 of each row holds a row kind: 0 for a data
		/// row, 1 for a thin separator line, and 2 for a numeric totals row. Any other value
		/// produces no output for that row.
		/// </summary>
		private static string BarChartDataTable(string sourceString,string key,bool isHeaderVisible,DataTable dataTable, string footerFile)
		{			
			if (dataTable != null)
			{
				string headString = "";
				// 表头单元分割符
				string colSplit;
				// 头部分定义、数据部分定义、字段头格，数据段格
				int headRowSpan,dataRowSpan,headRowHeight=25,dataRowHeight=20;
				string headCell;
				int mergeCol;
				// 表头定义
				if (dataTable.ExtendedProperties["HeadRowSpan"]!=null)
					headRowSpan = Convert.ToInt32(dataTable.ExtendedProperties["HeadRowSpan"]);
				else
					headRowSpan = 1;
				if (dataTable.ExtendedProperties["DataRowSpan"]!=null)
					dataRowSpan = Convert.ToInt32(dataTable.ExtendedProperties["DataRowSpan"]);
				else
					dataRowSpan = 1;
				if (dataTable.ExtendedProperties["HeadRowHeight"]!=null)
					headRowHeight = Convert.ToInt32(dataTable.ExtendedProperties["HeadRowHeight"]);
				if (dataTable.ExtendedProperties["DataRowHeight"]!=null)
					dataRowHeight = Convert.ToInt32(dataTable.ExtendedProperties["DataRowHeight"]);
				
				if (isHeaderVisible)
				{
					headString = "<table name='dataTable' width=100% cellPadding=0 cellSpacing=0  frame=box style='BORDER-COLLAPSE: collapse; FONT-SIZE: 13px;' bgColor=white borderColor=black>\r\n";
					headString += "<tr height='"+headRowHeight.ToString()+"' width=100% bgColor='#ffffff'>";
					for (int t=0;t<dataTable.Columns.Count;t++)
					{
						if (dataTable.Columns[t].ExtendedProperties["Visible"]==null || (dataTable.Columns[t].ExtendedProperties["Visible"]!=null && Convert.ToBoolean(dataTable.Columns[t].ExtendedProperties["Visible"])))
						{
							// A column with a "ColSplit" value has a two-part caption, e.g.
							// "Sales|Q1" with "|". The first header row shows the group part and
							// the second row shows the sub part.
							if (dataTable.Columns[t].ExtendedProperties["ColSplit"]!=null)
								colSplit = dataTable.Columns[t].ExtendedProperties["ColSplit"].ToString();
							else
								colSplit = "";

							// An unsplit column takes one cell spanning headRowSpan rows, so it
							// lines up beside both header rows of the split columns.
							if (colSplit=="")
								headString+="<td height='"+headRowHeight.ToString()+"' rowspan='"+(headRowSpan)+"'><strong>"+dataTable.Columns[t].Caption+"</strong></td>";
							else
							{
								headCell = dataTable.Columns[t].Caption.Substring(0,dataTable.Columns[t].Caption.IndexOf(colSplit));
								// Only the first column of a group gets a cell, spanning mergeCol
								// columns. Its width is integer math over all columns, e.g. 2 of 7
								// gives 28%.
								mergeCol = CountMergeCol(dataTable.Columns,t,colSplit,headCell);
								if (mergeCol>0)
								{
									headString+="<td align='center' height='"+headRowHeight.ToString()+"'"+"colspan="+mergeCol.ToString()+
										" width='"+(100*mergeCol/dataTable.Columns.Count).ToString()+"%'><strong>"+headCell+"</strong></td>";
								}
							}
						}
					}
					headString+="</tr>\r\n";
					// The second header row gets a cell only for split columns. The height
					// attribute is fixed at 25 here, while the cells use headRowHeight.
					headString+="<tr height='25' width=100% bgColor='#ffffff'>";
					for (int t=0;t<dataTable.Columns.Count;t++)
					{
						if (dataTable.Columns[t].ExtendedProperties["Visible"]==null || (dataTable.Columns[t].ExtendedProperties["Visible"]!=null && Convert.ToBoolean(dataTable.Columns[t].ExtendedProperties["Visible"])))
						{
							if (dataTable.Columns[t].ExtendedProperties["ColSplit"]!=null)
								colSplit = dataTable.Columns[t].ExtendedProperties["ColSplit"].ToString();
							else
								colSplit = "";

							// The sub-caption is taken from one character past where the separator
							// starts, so "Sales|Q1" with "|" gives "Q1". Each cell's width is 100
							// divided by the column count, e.g. 14% for 7 columns.
							if (colSplit!="")
								headString+="<td align='center' height='"+headRowHeight.ToString()+"' width='"+(100/dataTable.Columns.Count).ToString()+"%'><strong>"+
									dataTable.Columns[t].Caption.Substring(dataTable.Columns[t].Caption.IndexOf(colSplit)+1,dataTable.Columns[t].Caption.Length-dataTable.Columns[t].Caption.IndexOf(colSplit)-1)+
									"</strong></td>";
						}
					}
					headString+="</tr>\r\n";
				}

				// 循环数据行
				for (int j=0;j<dataTable.Rows.Count;j++)
				{
					// Convert.ToInt32 is applied to column 0 of every row, so that column must
					// hold a value convertible to an integer.
					if (Convert.ToInt32(dataTable.Rows[j][0])==0)
					{
						headString+="<tr height='"+dataRowHeight.ToString()+"' width=100% bgColor='#ffffff'>";
						for (int i=0;i<dataTable.Columns.Count;i++)
						{
							if(dataTable.Columns[i].ExtendedProperties["Visible"]==null || (dataTable.Columns[i].ExtendedProperties["Visible"]!=null && Convert.ToBoolean(dataTable.Columns[i].ExtendedProperties["Visible"])))
							{
								// A DBNull value is sent down the string branch even in a numeric
								// column, so it renders as an empty text cell rather than a
								// centred number.
								if (dataTable.Columns[i].DataType==Type.GetType("System.String") || dataTable.Rows[j][i]==DBNull.Value)
								{
									if (dataTable.Columns[i].ExtendedProperties["MergeCell"]==null || (dataTable.Columns[i].ExtendedProperties["MergeCell"]!=null && !Convert.ToBoolean(dataTable.Columns[i].ExtendedProperties["MergeCell"])))
									{
										// Unmerged text cells use the table's DataRowSpan as their
										// rowspan.
										headString+="<td height='"+dataRowHeight.ToString()+"' align='left' rowspan='"+(dataRowSpan)+"'>"+HtmlCell(dataTable.Rows[j][i])+"</td>";
									}
									else
									{
										// The mergeCol variable is reused here to hold a row count
										// from CountMergeRow.
										mergeCol = CountMergeRow(dataTable,i,j,dataTable.Rows[j][i].ToString());
										if (mergeCol>0)
											headString+="<td height='"+dataRowHeight.ToString()+"' align='left' rowspan='"+mergeCol.ToString()+"'>"+HtmlCell(dataTable.Rows[j][i])+"</td>";
									}

								}
								else
								{
									headString+="<td height='"+dataRowHeight.ToString()+"' align='middle'>"+HtmlCell(dataTable.Rows[j][i])+"</td>";							
								}
							}
						}
						headString+="</tr>\r\n";
					}
 
					// Separator rows write a 5-pixel black cell only for visible non-string,
					// non-null columns. Text and null columns get no cell at all, so the row has
					// fewer cells than a data row.
					if (Convert.ToInt32(dataTable.Rows[j][0])==1)
					{
						// 插入统计分隔线
						headString+="<tr height='5' width=100% bgColor='#ffffff'>";
						for (int i=0;i<dataTable.Columns.Count;i++)
						{
							if(dataTable.Columns[i].ExtendedProperties["Visible"]==null || (dataTable.Columns[i].ExtendedProperties["Visible"]!=null && Convert.ToBoolean(dataTable.Columns[i].ExtendedProperties["Visible"])))
							{
								if (dataTable.Columns[i].DataType==Type.GetType("System.String") || dataTable.Rows[j][i]==DBNull.Value)
								{
								}
								else
								{
									headString+="<td height='5' bgColor='#000000'></td>";							
								}
							}
						}
						headString+="</tr>\r\n";
					}

					// Totals rows likewise write only the non-string, non-null values, with no
					// cells for the text columns.
					if (Convert.ToInt32(dataTable.Rows[j][0])==2)
					{
						headString+="<tr height='"+dataRowHeight.ToString()+"' width=100% bgColor='#ffffff'>";
						for (int i=0;i<dataTable.Columns.Count;i++)
						{
							if(dataTable.Columns[i].ExtendedProperties["Visible"]==null || (dataTable.Columns[i].ExtendedProperties["Visible"]!=null && Convert.ToBoolean(dataTable.Columns[i].ExtendedProperties["Visible"])))
							{
								if (dataTable.Columns[i].DataType==Type.GetType("System.String") || dataTable.Rows[j][i]==DBNull.Value)
								{
								}
								else
								{
									headString+="<td height='"+dataRowHeight.ToString()+"' align='middle'>"+HtmlCell(dataTable.Rows[j][i])+"</td>";							
								}
							}
						}
						headString+="</tr>\r\n";
					}
				}
				if (isHeaderVisible)
					headString += "</Table>\r\n";
				// The footer file's text follows the table, with or without the table tags. Then
				// every occurrence of the token in the source is replaced by the result.
				headString += GetFileContent(footerFile);

				return sourceString.Replace(key,headString);
			}
			else
				return sourceString;
		}


	}
}

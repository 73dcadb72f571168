/*
 * Runs SQL against a book database through BookSQL objects taken from a BookDB, and returns the
 * results as DataTables and DataSets or applies changes to the data. Reads cover schedules and
 * their resources, tags, reset patterns, table rows and grouped view rows. Per-field SQL
 * expressions go into the select list, and DataTable expressions are applied after each fill.
 * Writes cover schedules, tags, field and row updates, deletes and new records. For a new record,
 * WriteEmptyRecord can fill string fields from AutoIncrement default options through the static
 * BookDB and BookField, and OnNumberRequest queues counter decrements in RollbackStatementList for
 * RollbackDefaultValue to replay later.
 */
using System;
using System.Collections.Generic;
using System.Data;

using EvlaVia.BookCore.Book.DefaultValue;

namespace EvlaVia.BookCore.VistaDBBook {
    //This class contain SQL string related to book database and help others read book Data in an OOP way
    public static class BookData {
        /// <summary>
        /// Holds a value only during the default-value pass in WriteEmptyRecord, which clears it
        /// afterwards. OnNumberRequest does nothing while this is null, so number requests raised
        /// outside that pass are ignored.
        /// </summary>
        static BookDB BookDB = null;
        /// <summary>
        /// The field whose AutoIncrement is being evaluated. OnNumberRequest uses its owner table
        /// index and its name as the key into _patterns, so it must be set whenever BookDB is set.
        /// </summary>
        static Book.Field BookField = null;
        /// <summary>
        /// Holds one decrement statement for each counter that OnNumberRequest advanced since the
        /// start of the last WriteEmptyRecord. It is cleared at the start of each WriteEmptyRecord
        /// and again after RollbackDefaultValue replays it, so a rollback undoes the counters of
        /// one new record only.
        /// </summary>
        static List<string> RollbackStatementList = new List<string>();
        /// <summary>
        /// WriteEmptyRecord passes this value to AutoIncrement.GetResult for every string default
        /// it evaluates.
        /// </summary>
        public static bool IsPeek = false; //this value is used to find correct autonumber for new record. As we will call get autonumber result recursive, but vistadb will increase the number anyway however so we need to set this value
        /// <summary>
        /// Doubles each single quote so the text can sit inside a '...' SQL literal, e.g. O'Hara
        /// becomes O''Hara. A null input stays null, and string.Format then writes it as empty
        /// text.
        /// </summary>
        static string EscapeSqlText(string pText) {
            return pText == null ? null : pText.Replace("'", "''");
        }
        /// <summary>
        /// Returns a DataSet with three tables: Schedules, Resources and Resources2. It first makes
        /// sure that every record of pTable and pTable2 has a _resources row, so the later joins
        /// can find them. pResourceList and pResourceList2 are comma-separated record ids placed as
        /// they are inside IN (...). One BookSQL serves every statement and is disposed at the end.
        /// </summary>
        public static DataSet ReadSchedules(BookDB pBookDB, Book.Table pTable, string pResourceNameField, string pResourceImageField, string pResourceColorField, Book.Table pTable2, string pGUID, string pResourceList, string pResourceList2, bool pHideSharedSchedule) {
            DataSet myDataSet = new DataSet();
			myDataSet.DataSetName = pBookDB.GetTitle();
			BookSQL myBookSql = pBookDB.GetBookSql(false);
			string mySql = "";
			if (pTable != null) {
				mySql = "insert into _resources ";
				// The values are positional, so they must match the column order of _resources.
				// The last two are the table index and the record _auto_id, the same pair the
				// not-exists check compares, so only records without a resource row get one, and a
				// second call inserts nothing.
				mySql += string.Format("select 0,0,'',null,null,'',{1},[{0}]._auto_id from [{0}] where not exists (select _resources.UniqueID from _resources where _resources.Data_auto_id = [{0}]._auto_id and _resources.TBL_Index = {1})",
						pTable.GetTableName(), pTable.Index);
				myBookSql.ExecuteCommand(mySql);
			}
			// Does the same for the second table, whose resources later fill Resources2.
			if (pTable2 != null) {
				mySql = "insert into _resources ";
				mySql += string.Format("select 0,0,'',null,null,'',{1},[{0}]._auto_id from [{0}] where not exists (select _resources.UniqueID from _resources where _resources.Data_auto_id = [{0}]._auto_id and _resources.TBL_Index = {1})",
						pTable2.GetTableName(), pTable2.Index);
				myBookSql.ExecuteCommand(mySql);
			}
            DataTable myDataTableSchedules = new DataTable();
            myDataTableSchedules.TableName = "Schedules";
            myDataSet.Tables.Add(myDataTableSchedules);
            // Schedules are inner joined to _resources, so a schedule is kept only when its
            // ResourceID has a matching resource row that passes the conditions added below.
            mySql = @"select _schedules.UniqueID,Type,StartDate,EndDate,AllDay,Subject,
                        Location,Description,Status,Label,_schedules.ResourceID,_schedules.ResourceID2,
                        ReminderInfo,RecurrenceInfo,GUID from _schedules";
            
            
			if (pTable != null) {
                // A schedule on the shared resource (TBL_Index -1) is kept whatever its GUID. A
                // schedule on a record resource of pTable is kept only when its GUID equals pGUID.
                // Schedules on resources of any other table are dropped.
                mySql += string.Format(" inner join _resources on _schedules.ResourceID = _resources.ResourceID and (TBL_Index = -1 or (TBL_Index = {0} and GUID = '{1}'))", pTable.Index, EscapeSqlText(pGUID));
				if (!string.IsNullOrEmpty(pResourceList)) {
					// Narrows record resources to the listed record ids. The shared resource still
					// passes, e.g. "3,7" keeps schedules of records 3 and 7 plus the shared ones.
					mySql += string.Format(" and (TBL_Index = -1 or _resources.Data_auto_id in ({0}))", pResourceList);
				}
			}
			else {
				// With no table, a schedule passes if its resource is shared or if the schedule's
				// GUID matches, whichever table the resource belongs to.
				mySql += string.Format(" inner join _resources on _schedules.ResourceID = _resources.ResourceID and (TBL_Index = -1 or GUID = '{0}')", EscapeSqlText(pGUID));
			}
			myBookSql.FillDataTable(mySql, myDataTableSchedules);
			// This second query adds schedules that have no resource at all, which the inner join
			// above left out, and fills them into the same Schedules table.
			mySql = @"select _schedules.UniqueID,Type,StartDate,EndDate,AllDay,Subject,
                        Location,Description,Status,Label,_schedules.ResourceID,_schedules.ResourceID2,
                        ReminderInfo,RecurrenceInfo,GUID from _schedules where ResourceID is null";
			// With an empty pGUID there is no GUID filter, so every unassigned schedule in the
			// database is added.
			if (!string.IsNullOrEmpty(pGUID)) {
				mySql += string.Format(" and GUID = '{0}'", EscapeSqlText(pGUID));
			}
            myBookSql.FillDataTable(mySql, myDataTableSchedules);
			DataTable myDataTableResources = new DataTable();
			myDataTableResources.TableName = "Resources";
			myDataSet.Tables.Add(myDataTableResources);
			// The Resources table starts with the shared row, keyed TBL_Index -1 and Data_auto_id
			// -1. Its name is always shown as the literal 'Default Schedule' whatever is stored.
			if (!pHideSharedSchedule) {
				mySql = string.Format(@"select UniqueID,ResourceID,'Default Schedule' as ResourceName,
                                                        Color,Image,BookFullName,TBL_Index,Data_auto_id from _resources where TBL_Index=-1 and Data_auto_id=-1");
				myBookSql.FillDataTable(mySql, myDataTableResources);
				// On first use the shared row does not exist yet, so it is inserted and the same
				// select runs again to load it. Without this row the TBL_Index = -1 branch of the
				// schedule join would have nothing to match.
				if (myDataTableResources.Rows.Count <= 0) {
					string myInsertSql = "insert into _resources (ResourceName,BookFullName,TBL_Index,Data_auto_id) values ('Default Schedule','',-1,-1)";
					myBookSql.ExecuteCommand(myInsertSql);
					myBookSql.FillDataTable(mySql, myDataTableResources);
				}
			}
			// "[Not Set]" in any letter case means no mapped field. Making it empty sends the
			// resource query back to the matching _resources column.
			if (string.Compare(pResourceImageField, "[Not Set]", true) == 0) {
				pResourceImageField = "";
			}
			if (string.Compare(pResourceNameField, "[Not Set]", true) == 0) {
				pResourceNameField = "";
			}
			if (string.Compare(pResourceColorField, "[Not Set]", true) == 0) {
				pResourceColorField = "";
			}
			// Each resource takes its name, image and color from the mapped columns of its linked
			// record, or from _resources when a mapping is empty. For example, pResourceNameField
			// "Name" on table Staff gives [Staff].[Name] as ResourceName. A color value of 0 is
			// returned as null.
			if (pTable != null) {
				mySql = string.Format(@"select _resources.UniqueID,_resources.ResourceID,{0} as ResourceName,
                                                                case {2} when 0 then null else {2} end  as Color,
                                                {1} as Image,_resources.BookFullName,_resources.TBL_Index,_resources.Data_auto_id from _resources",
													(string.IsNullOrEmpty(pResourceNameField) ? "_resources.ResourceName" : "[" + pTable.GetTableName() + "].[" + pResourceNameField + "]"),
													(string.IsNullOrEmpty(pResourceImageField) ? "_resources.Image" : "[" + pTable.GetTableName() + "].[" + pResourceImageField + "]"),
													(string.IsNullOrEmpty(pResourceColorField) ? "_resources.Color" : "[" + pTable.GetTableName() + "].[" + pResourceColorField + "]")
													);
				mySql += string.Format(" inner join [{0}] on [{0}]._auto_id = _resources.Data_auto_id",
						pTable.GetTableName()
					);
				// Only resources of this table are returned, so the shared row loaded above stays
				// the only one with TBL_Index -1.
				mySql += string.Format(" where _resources.TBL_Index = {0}",
						pTable.Index
					);
				if (!string.IsNullOrEmpty(pResourceList)) {
					mySql += string.Format(" and _resources.Data_auto_id in ({0})", pResourceList);
				}
			}
			else {
				// With no table, the where 1=0 below makes this select add no rows, so Resources
				// holds at most the shared row.
				mySql = string.Format(@"select _resources.UniqueID,_resources.ResourceID,_resources.ResourceName,_resources.Color,
                                                _resources.Image,_resources.BookFullName,_resources.TBL_Index,_resources.Data_auto_id from _resources",
													"_resources",
													(string.IsNullOrEmpty(pResourceNameField) ? "ResourceName" : pResourceNameField),
													(string.IsNullOrEmpty(pResourceImageField) ? "Image" : pResourceImageField)
					);
				mySql += " where 1=0";
			}
            myBookSql.FillDataTable(mySql, myDataTableResources);
			DataTable myDataTableResource2 = new DataTable();
			myDataTableResource2.TableName = "Resources2";
			myDataSet.Tables.Add(myDataTableResource2);
			// Resources2 gets every column of the linked pTable2 record through [T].*, after the
			// fixed _resources columns. Without pTable2 it stays an empty table.
			if (pTable2 != null) {
				mySql = string.Format(@"select _resources.UniqueID,_resources.ResourceID,_resources.ResourceName,_resources.Color,
                                                _resources.Image,_resources.BookFullName,_resources.TBL_Index,_resources.Data_auto_id, [{0}].* from _resources",
						pTable2.GetTableName()
					);
				mySql += string.Format(" inner join [{0}] on [{0}]._auto_id = _resources.Data_auto_id",
						pTable2.GetTableName()
					);
				mySql += string.Format(" where _resources.TBL_Index = {0}",
						pTable2.Index
					);
				if (!string.IsNullOrEmpty(pResourceList2)) {
					mySql += string.Format(" and _resources.Data_auto_id in ({0})", pResourceList2);
				}
				myBookSql.FillDataTable(mySql, myDataTableResource2);
			}
			myBookSql.Dispose();
			return myDataSet;
		}
		/// <summary>
		/// Returns the tag text for one record, keyed by table index and the row's auto id. Any
		/// result that is not a string, such as DBNull, gives an empty string.
		/// </summary>
		public static string ReadTag(BookDB pBookDB, Book.Table pTable, DataRow pDataRow) {
			string myResult = "";
			string mySql = string.Format("select TAG_text from _tags where TAG_TBL_index = {0} and TAG_Data_auto_id = {1}", pTable.Index, pDataRow[Book.Book.AutoIDFieldName]);
			BookSQL myBookSql = pBookDB.GetBookSql(false);
			object myObject = myBookSql.ExecuteReader(mySql);
			if (myObject is string) {
				myResult = myObject as string;
			}
			myBookSql.Dispose();
			return myResult;
		}
		/// <summary>
		/// Each inner list holds one tag row in select order: table index, record id, text.
		/// </summary>
		public static List<List<object>> ReadTagListAll(BookDB pBookDB, Book.Table pTable) {
			List<List<object>> myResult = new List<List<object>>();
			string mySql = string.Format("select TAG_TBL_index, TAG_Data_auto_id, TAG_text from _tags where TAG_TBL_index = {0}", pTable.Index);
			BookSQL myBookSql = pBookDB.GetBookSql(false);
			myResult = myBookSql.ExecuteReaderItems(mySql);
			myBookSql.Dispose();
			return myResult;
		}
		public static DataTable ReadTagTableAll(BookDB pBookDB, Book.Table pTable) {
			DataTable myResult = new DataTable();
			string mySql = string.Format("select TAG_TBL_index, TAG_Data_auto_id, TAG_text from _tags where TAG_TBL_index = {0}", pTable.Index);
			BookSQL myBookSql = pBookDB.GetBookSql(false);
			myBookSql.FillDataTable(mySql, myResult);
			myBookSql.Dispose();
			return myResult;
		}
		/// <summary>
		/// Returns the tags of every table whose index is above 0.
		/// </summary>
		public static DataTable ReadTagAll(BookDB pBookDB) {
			DataTable myResult = new DataTable();
			string mySql = string.Format("select TAG_TBL_index, TAG_Data_auto_id, TAG_text from _tags where TAG_TBL_index > 0");
			BookSQL myBookSql = pBookDB.GetBookSql(false);
			myBookSql.FillDataTable(mySql, myResult);
			myBookSql.Dispose();
			return myResult;
		}
		/// <summary>
		/// Returns every reset pattern row, each with its stored next counter value.
		/// </summary>
		public static DataTable ReadResetPattern(BookDB pBookDB) {
			DataTable myResult = new DataTable();
			string mySql = "select * from _patterns";
			BookSQL myBookSql = pBookDB.GetBookSql(false);
			myBookSql.FillDataTable(mySql, myResult);
			myBookSql.Dispose();
			return myResult;
		}
		/// <summary>
		/// Returns only the reset patterns of one table, matched by PAT_Table_Index.
		/// </summary>
		public static DataTable ReadResetPattern(BookDB pBookDB, Book.Table pTable) {
			DataTable myResult = new DataTable();
			string mySql = string.Format("select * from _patterns where PAT_Table_Index = {0}", pTable.Index);
			BookSQL myBookSql = pBookDB.GetBookSql(false);
			myBookSql.FillDataTable(mySql, myResult);
			myBookSql.Dispose();
			return myResult;
		}
        /// <summary>
        /// The select list starts with a constant false column named $_check and the two auto-id
        /// columns, then one entry per field from GetFieldSQLExpression. pWhere and pOrder are
        /// appended as raw SQL. After the fill, fields of the Expression type get a DataTable
        /// column expression, so the DataTable computes those columns from the other loaded
        /// columns.
        /// </summary>
        public static DataTable ReadTable(BookDB pBookDB, Book.Table pTable, string pWhere, string pOrder) {
            List<string> myColumnList = new List<string>();
            myColumnList.Add(Book.Book.AutoIDFieldName);
            myColumnList.Add(Book.Book.AutoIDParentFieldName);
            foreach (Book.Field myField in pTable.Fields.Values) {
                myColumnList.Add(string.Format("{0}", GetFieldSQLExpression(myField)));
            }
            string mySql = string.Format("select false as [$_check], {0} from {1}", string.Join(",", myColumnList.ToArray()), pTable.GetTableName());
            if (!string.IsNullOrEmpty(pWhere)) {
                mySql += string.Format(" where {0}", pWhere);
            }
            if (!string.IsNullOrEmpty(pOrder)) {
                mySql += string.Format(" order by {0}", pOrder);
            }
            DataTable myDataTable = new DataTable();
            // The using block still disposes the BookSQL when the return inside it leaves the
            // block.
            using (BookSQL myBookSql = pBookDB.GetBookSql(false)) {
                myBookSql.FillDataTable(mySql, myDataTable);
                foreach (Book.Field myField in pTable.Fields.Values) {
                    UpdateColumnsExpression(myField, myDataTable);
                }
                return myDataTable;
            }
        }
        /// <summary>
        /// Works like the overload above but selects only the listed fields. An Expression field
        /// that refers to a column outside the list fails to apply, and UpdateColumnsExpression
        /// ignores that failure, so the column keeps its fetched values.
        /// </summary>
        public static DataTable ReadTable(BookDB pBookDB, Book.Table pTable, List<Book.Field> pFieldList, string pWhere, string pOrder) {
            List<string> myColumnList = new List<string>();
            myColumnList.Add(Book.Book.AutoIDFieldName);
            myColumnList.Add(Book.Book.AutoIDParentFieldName);
            foreach (Book.Field myField in pFieldList) {
                myColumnList.Add(string.Format("{0}", GetFieldSQLExpression(myField)));
            }
            string mySql = string.Format("select false as [$_check], {0} from {1}", string.Join(",", myColumnList.ToArray()), pTable.GetTableName());
            if (!string.IsNullOrEmpty(pWhere)) {
                mySql += string.Format(" where {0}", pWhere);
            }
            if (!string.IsNullOrEmpty(pOrder)) {
                mySql += string.Format(" order by {0}", pOrder);
            }
            DataTable myDataTable = new DataTable();
            using (BookSQL myBookSql = pBookDB.GetBookSql(false)) {
                myBookSql.FillDataTable(mySql, myDataTable);
                foreach (Book.Field myField in pFieldList) {
                    UpdateColumnsExpression(myField, myDataTable);
                }
                return myDataTable;
            }
        }
        /// <summary>
        /// Builds a grouped query from the view. Visible fields with no aggregate are selected and
        /// grouped by, and aggregated fields become SUM, AVG, COUNT, MAX or MIN aliased to the
        /// field name. For example, A with no aggregate and B with Sum gives: select false as
        /// [$_check], #[A], SUM(#[B]) as [B] from [T] group by #[A].
        /// </summary>
        public static DataTable ReadTable(BookDB pBookDB, Book.View.View pView, string pWhere) {
            List<string> myColumnList = new List<string>();
            List<string> myAggregateList = new List<string>();
            List<string> myGroupByList = new List<string>();
            List<string> mySortList = new List<string>();
			Book.Table myTable = pView.TableView.Table;
            foreach (Book.View.FieldView myFieldView in pView.TableView.Fields.Values) {
                // Hidden fields and view fields missing from the table are skipped entirely,
                // including their sort order.
                if (myFieldView.Visible && myTable.Fields.ContainsKey(myFieldView.FieldName)) {
                    switch (myFieldView.Aggregate) {
                        case Book.AggregateType.None: {
                                myColumnList.Add(string.Format("{0}", GetFieldSQLExpression(myTable.Fields[myFieldView.FieldName])));
                                // The group-by entry uses the form without an alias, because an
                                // "as [name]" alias cannot appear in GROUP BY.
                                myGroupByList.Add(string.Format("{0}", GetFieldSQLExpression(myTable.Fields[myFieldView.FieldName], true)));
                            }
                            break;
						case Book.AggregateType.Sum: {
								myAggregateList.Add(string.Format("SUM({0}) as [{1}]", GetFieldSQLExpression(myTable.Fields[myFieldView.FieldName],true), myFieldView.FieldName));
							}
							break;
						case Book.AggregateType.Average: {
								myAggregateList.Add(string.Format("AVG({0}) as [{1}]", GetFieldSQLExpression(myTable.Fields[myFieldView.FieldName], true), myFieldView.FieldName));
							}
							break;
						case Book.AggregateType.Count: {
								myAggregateList.Add(string.Format("COUNT({0}) as [{1}]", GetFieldSQLExpression(myTable.Fields[myFieldView.FieldName], true), myFieldView.FieldName));
							}
							break;
						case Book.AggregateType.Maximum: {
								myAggregateList.Add(string.Format("MAX({0}) as [{1}]", GetFieldSQLExpression(myTable.Fields[myFieldView.FieldName], true), myFieldView.FieldName));
							}
							break;
						case Book.AggregateType.Minimum: {
								myAggregateList.Add(string.Format("MIN({0}) as [{1}]", GetFieldSQLExpression(myTable.Fields[myFieldView.FieldName], true), myFieldView.FieldName));
							}
							break;
					}
                    // Sorting uses the bracketed field name in the output, so aggregate aliases
                    // and SQLExpression aliases can be sorted too, e.g. Descending on B adds "[B]
                    // DESC".
                    switch (myFieldView.SortOrder) {
                        case Book.SortDirection.None: {
							}break;
						case Book.SortDirection.Ascending: {
								mySortList.Add(string.Format("[{0}]", myFieldView.FieldName));
							}break;
						case Book.SortDirection.Descending: {
								mySortList.Add(string.Format("[{0}] DESC", myFieldView.FieldName));
							}
							break;
					}
                }
            }
			// Aggregate columns always come after the plain columns in the select list, whatever
			// their order in the view.
			myColumnList.AddRange(myAggregateList);

			string mySql = string.Format("select false as [$_check], {0} from [{1}] ", string.Join(",", myColumnList.ToArray()), pView.TableView.Table.GetTableName());
            if (!string.IsNullOrEmpty(pWhere)) {
                mySql += string.Format(" where {0}", pWhere);
            }
            // When every visible field is aggregated there is no group by, so the query returns a
            // single summary row.
            if (myGroupByList.Count > 0) {
                mySql += " group by " + string.Join(",", myGroupByList.ToArray());
            }
            if (mySortList.Count > 0) {
                mySql += " order by " + string.Join(",", mySortList.ToArray());
            }
            DataTable myDataTable = new DataTable();
            using (BookSQL myBookSql = pBookDB.GetBookSql(false)) {
                myBookSql.FillDataTable(mySql, myDataTable);
                // Loops over every table field. Fields absent from the grouped result are skipped
                // by the Columns.Contains check inside UpdateColumnsExpression.
                foreach (Book.Field myField in myTable.Fields.Values) {
                    UpdateColumnsExpression(myField, myDataTable);
                }
                return myDataTable;
            }
        }
        /// <summary>
        /// Applies an expression only when the column is loaded, the field has the Expression type
        /// and the expression text is not empty. Line breaks become spaces. An invalid expression
        /// throws when assigned, and the empty catch swallows it, so the column keeps the values
        /// that were read from the database.
        /// </summary>
        static void UpdateColumnsExpression(Book.Field pField, DataTable pDataTable) {
            try {
                if (pDataTable.Columns.Contains(pField.Name) && pField.ExpressionType == Book.FieldExpressType.Expression && !string.IsNullOrEmpty(pField.ExpressionString)) {
                    string myExpressString = pField.ExpressionString.Replace('\n', ' ').Replace('\r', ' ');
                    pDataTable.Columns[pField.Name].Expression = myExpressString;
                }
            }
            catch (Exception) {
            }
                     
        }
        /// <summary>
        /// The normal select-list form, which carries an alias for SQL expressions.
        /// </summary>
        static string GetFieldSQLExpression(Book.Field pField) {
            return GetFieldSQLExpression(pField, false);
        }
        /// <summary>
        /// A plain field is written as "#[Name]". A SQLExpression field becomes "(expr) as [Name]",
        /// or just "(expr)" when pForGroupBy is set, so it can go into GROUP BY or inside an
        /// aggregate. For example, "Price*Qty" on a field Total gives "(Price*Qty) as [Total]".
        /// Line breaks become spaces so the expression stays on one SQL line.
        /// </summary>
        static string GetFieldSQLExpression(Book.Field pField, bool pForGroupBy) {
            string myFieldStatement = "#[" + pField.Name + "]";
            if (pField.ExpressionType == Book.FieldExpressType.SQLExpression && !string.IsNullOrEmpty(pField.ExpressionString)) {
                string myExpressString = pField.ExpressionString.Replace('\n', ' ').Replace('\r', ' ');
                if (pForGroupBy) {
                    myFieldStatement = string.Format("({0})", myExpressString);
                }
                else{
                    myFieldStatement = string.Format("({0}) as [{1}]", myExpressString, pField.Name);
                }
            }
            return myFieldStatement;
        }

		/// <summary>
		/// Deletes every schedule whose GUID matches and returns the result object from
		/// ExecuteCommand.
		/// </summary>
		public static BookSQLCommandResult DeleteSchedule(BookDB pBookDB, string pGUID) {
			BookSQLCommandResult myResult = null;
            BookSQL myBookSql = pBookDB.GetBookSql(false);
            string mySql = string.Format("delete _schedules where GUID='{0}'", EscapeSqlText(pGUID));
            myResult = myBookSql.ExecuteCommand(mySql);
			myBookSql.Dispose();
			return myResult;
		}
        /// <summary>
        /// Builds one parameterized command per row for "add", "update" or "delete", matched
        /// without regard to case. Any other action adds no commands and returns an empty list. The
        /// commands run together through one ExecuteCommand call on the connection opened here, and
        /// the finally block closes and disposes the connection even when building or running them
        /// throws.
        /// </summary>
        public static List<BookSQLCommandResult> WriteSchedule(BookDB pBookDB, List<DataRow> pRows, string pAction, string pGUID) {
            List<BookSQLCommandResult> myResult = new List<BookSQLCommandResult>();
            BookSQL myBookSql = pBookDB.GetBookSql(false);
            try {
                myBookSql.OpenConnection();
                List<BookSQLCommand> myCommandList = new List<BookSQLCommand>();
                string mySql = "";
                VistaDB.Provider.VistaDBCommand myVistaDbCommand = null;
                foreach (DataRow myRow in pRows) {
                    mySql = "";
                    // Each command is bound to the one connection opened above, so the whole batch
                    // runs on it.
                    myVistaDbCommand= new VistaDB.Provider.VistaDBCommand();
                    myVistaDbCommand.Connection = myBookSql.Connection;
                    if (string.Compare(pAction, "add", true) == 0) {
                        mySql = "insert into _schedules (UniqueID,Type,StartDate,EndDate,AllDay,Subject,Location,Description,Status,Label,ResourceID,ReminderInfo,RecurrenceInfo,GUID) values ";
                        mySql += " (@UniqueID,@Type,@StartDate,@EndDate,@AllDay,@Subject,@Location,@Description,@Status,@Label,@ResourceID,@ReminderInfo,@RecurrenceInfo,@GUID) ";
                        myVistaDbCommand.CommandText = mySql;
                        // Every column of the row's table becomes a parameter named @ plus the
                        // column name. Columns that the statement does not use still get a
                        // parameter, and the table needs a GUID column so that @GUID exists before
                        // it is overwritten.
                        foreach (DataColumn myColumn in myRow.Table.Columns) {
                            myVistaDbCommand.Parameters.Add("@" + myColumn.ColumnName, myRow[myColumn]);
                        }
                        // The row's own GUID is replaced by pGUID, so every added schedule is
                        // stamped with the caller's GUID.
                        myVistaDbCommand.Parameters["@GUID"].Value = pGUID;
                        myCommandList.Add(new BookSQLCommand(myVistaDbCommand,true));
                    }
                    else if (string.Compare(pAction, "update", true) == 0) {
                        mySql = "update _schedules set Type=@Type,StartDate=@StartDate,EndDate=@EndDate,";
                        mySql += "AllDay=@AllDay,Subject=@Subject,Location=@Location,Description=@Description,Status=@Status,Label=@Label,";
                        mySql += "ResourceID=@ResourceID,ReminderInfo=@ReminderInfo,RecurrenceInfo=@RecurrenceInfo,GUID=@GUID";
                        mySql += " where UniqueID=@UniqueID";
                        myVistaDbCommand.CommandText = mySql;
                        foreach (DataColumn myColumn in myRow.Table.Columns) {
                            myVistaDbCommand.Parameters.Add("@" + myColumn.ColumnName, myRow[myColumn]);
                        }
                        // An update also overwrites GUID with pGUID, so updated schedules move to
                        // the caller's GUID.
                        myVistaDbCommand.Parameters["@GUID"].Value = pGUID;
                        myCommandList.Add(new BookSQLCommand(myVistaDbCommand, true));
                    }
                    else if (string.Compare(pAction, "delete", true) == 0) {
                        // A delete needs only the row's UniqueID. The other columns are not bound.
                        mySql = "delete _schedules where UniqueID=@UniqueID";
                        myVistaDbCommand.CommandText = mySql;
                        myVistaDbCommand.Parameters.Add("@UniqueID", myRow["UniqueID"]);
                        myCommandList.Add(new BookSQLCommand(myVistaDbCommand, true));
                    }
                }
                if (myCommandList.Count > 0) {
                    myResult = myBookSql.ExecuteCommand(myCommandList);
                }
            }
            finally {
                myBookSql.CloseConnection();
                myBookSql.Dispose();
            }
			return myResult;
        }
		/// <summary>
		/// Writes a tag as an upsert. It reads the existing tag for the record first, then updates
		/// that tag if one is found and inserts a new one otherwise. The tag text is escaped into a
		/// literal.
		/// </summary>
		public static void WriteTag(BookDB pBookDB, Book.Table pTable, DataRow pDataRow, string pTag) {
			DataTable myDataTable = new DataTable();
			string mySql = string.Format("select TAG_text from _tags where TAG_TBL_index = {0} and TAG_Data_auto_id = {1}", pTable.Index, pDataRow[Book.Book.AutoIDFieldName]);
			using(BookSQL myBookSql = pBookDB.GetBookSql(false)) {
                myBookSql.FillDataTable(mySql, myDataTable);
                if (myDataTable.Rows.Count > 0) {
                    mySql = string.Format("update _tags set TAG_text = '{0}' where TAG_TBL_index = {1} and TAG_Data_auto_id = {2}", EscapeSqlText(pTag), pTable.Index, pDataRow[Book.Book.AutoIDFieldName]);
                }
                else {
                    mySql = string.Format("insert into _tags (TAG_text,TAG_TBL_index,TAG_Data_auto_id) values ('{0}',{1},{2})", EscapeSqlText(pTag), pTable.Index, pDataRow[Book.Book.AutoIDFieldName]);
                }
                myBookSql.ExecuteCommand(mySql);
            }
		}
        /// <summary>
        /// Sets the stored next value of one existing pattern row. If no row matches, the update
        /// changes nothing, and, unlike OnNumberRequest, no row is inserted.
        /// </summary>
        public static void WriteResetPattern(BookDB pBookDB, Book.Field pField, string pPattern, long pNextValue) {
            Book.Table myTable = pField.Owner;
            string mySql = string.Format("update _patterns set PAT_NextValue = {0} where PAT_Table_Index = {1} and PAT_FieldName = '{2}' and PAT_ResetPattern = '{3}'", pNextValue, myTable.Index, EscapeSqlText(pField.Name), EscapeSqlText(pPattern));
            BookSQL myBookSql = pBookDB.GetBookSql(false);
            myBookSql.ExecuteCommand(mySql);
            myBookSql.Dispose();
        }
        /// <summary>
        /// Forwards with no source row, so the new record gets only default values.
        /// </summary>
        public static DataTable WriteEmptyRecord(BookDB pBookDB, Book.Table pTable, long pParentAutoID) {
            return WriteEmptyRecord(pBookDB, pTable, pParentAutoID, null);
        }
        /// <summary>
        /// Forwards with the source row copied by matching field names, and new auto ids.
        /// </summary>
        public static DataTable WriteEmptyRecord(BookDB pBookDB, Book.Table pTable, long pParentAutoID, DataRow pDuplicateDataRow) {
            return WriteEmptyRecord(pBookDB, pTable, pParentAutoID, pDuplicateDataRow, false);
        }
        /// <summary>
        /// Forwards without a field mapping, so values are copied by matching field names.
        /// </summary>
        public static DataTable WriteEmptyRecord(BookDB pBookDB, Book.Table pTable, long pParentAutoID, DataRow pDuplicateDataRow, bool pDuplicateBothAutoID) {
            return WriteEmptyRecord(pBookDB, pTable, pParentAutoID, pDuplicateDataRow, pDuplicateBothAutoID, null);
        }
        /// <summary>
        /// Inserts one row with default values, or with values copied from pDuplicateDataRow.
        /// pFieldMapping maps a target field name to a source column name. The method reads the new
        /// row back by identity and, when the licence check passes, applies AutoIncrement string
        /// defaults both to the database and to the returned table. It returns null only when
        /// duplicating ids and the insert fails.
        /// </summary>
        public static DataTable WriteEmptyRecord(BookDB pBookDB, Book.Table pTable, long pParentAutoID, DataRow pDuplicateDataRow, bool pDuplicateBothAutoID, Dictionary<string,string> pFieldMapping) {
            List<string> myColumnNameList = new List<string>();
            List<string> myColumnParameterList = new List<string>();

            // This mode copies both ids from the source row as literal text, so the new row keeps
            // the source auto id and pParentAutoID is ignored. The source row must not be null
            // here. If the source has no parent column, the parent id is 0. If it has no auto-id
            // column, only the parent id is written.
            if (pDuplicateBothAutoID) {
                if (pDuplicateDataRow.Table.Columns.Contains(Book.Book.AutoIDFieldName)) {
                    myColumnNameList.Add(Book.Book.AutoIDFieldName);
                    myColumnParameterList.Add(pDuplicateDataRow[Book.Book.AutoIDFieldName].ToString());
                }
                if (pDuplicateDataRow.Table.Columns.Contains(Book.Book.AutoIDParentFieldName)) {
                    myColumnNameList.Add(Book.Book.AutoIDParentFieldName);
                    myColumnParameterList.Add(pDuplicateDataRow[Book.Book.AutoIDParentFieldName].ToString());
                }
                else {
                    myColumnNameList.Add(Book.Book.AutoIDParentFieldName);
                    myColumnParameterList.Add("0");
                }
            }
            else {
                // The normal mode writes only the parent id and leaves the auto id to the
                // database.
                myColumnNameList.Add(Book.Book.AutoIDParentFieldName);
                myColumnParameterList.Add(pParentAutoID.ToString());
            }
            VistaDB.Provider.VistaDBCommand myDbCommand = new VistaDB.Provider.VistaDBCommand();
            int myParameterIndex = 1;
            string myParameterName;
            object myParameterValue;
            // System fields are skipped. The other fields get @Field1, @Field2 and so on, in the
            // order of the Fields dictionary, with names and parameters appended in step so their
            // positions match.
            foreach (Book.Field myField in pTable.Fields.Values) {
                if (!Book.Book.IsSystemField(myField.Name)) {
                    myParameterName = string.Format("@Field{0}", myParameterIndex++);
                    myParameterValue = "";
                    myColumnNameList.Add(string.Format("[{0}]", myField.Name));
                    myColumnParameterList.Add(myParameterName);
                    // Defaults by type. A Number default "12.5" gives 12.5, while "abc" fails
                    // TryParse and gives 0. An empty DateTime default gives today at midnight, but
                    // an unparsable one gives DateTime.MinValue, because a failed TryParse sets
                    // that value. A Boolean default parses "true" or "false" in any case, and
                    // anything else gives false. Base types not listed keep the empty string.
                    switch (myField.BaseType) {
                        case Book.FieldBaseType.String: {
                                myParameterValue = string.IsNullOrEmpty(myField.DefaultValue) ? "" : myField.DefaultValue;
                            }
                            break;
                        case Book.FieldBaseType.Number: {
                                decimal myValue = 0;
                                decimal.TryParse(myField.DefaultValue, out myValue);
                                myParameterValue = string.IsNullOrEmpty(myField.DefaultValue) ? 0 : myValue;
                            }
                            break;
                        case Book.FieldBaseType.DateTime: {
                                DateTime myDateTime = DateTime.Now;
                                DateTime.TryParse(myField.DefaultValue, out myDateTime);
                                myParameterValue = string.IsNullOrEmpty(myField.DefaultValue) ? DateTime.Now.Date : myDateTime;
                            }
                            break;
                        case Book.FieldBaseType.Boolean: {
                                bool myBoolean = false;
                                bool.TryParse(myField.DefaultValue, out myBoolean);
                                myParameterValue = string.IsNullOrEmpty(myField.DefaultValue) ? false : myBoolean;
                            }
                            break;
                        case Book.FieldBaseType.Image: {
                                myParameterValue = null;
                            }
                            break;
                        case Book.FieldBaseType.Memo: {
                                myParameterValue = string.IsNullOrEmpty(myField.DefaultValue) ? "" : myField.DefaultValue;
                            }
                            break;
                    }
                    // When there is a mapping, a field missing from it gets the empty name, which
                    // no column matches, so the field keeps its default. A null in the source also
                    // keeps the default. Any exception while copying leaves the default in place.
                    if (pDuplicateDataRow != null) {
                        try {
                            string myDuplicateFieldName = myField.Name;  //name field name
                            if (pFieldMapping != null) {
                                if (pFieldMapping.ContainsKey(myField.Name)) {
                                    myDuplicateFieldName = pFieldMapping[myField.Name];
                                }
                                else {
                                    myDuplicateFieldName = "";	//this field is not found in the mapping and then leave it default value
                                }
                            }
                            if (pDuplicateDataRow.Table.Columns.Contains(myDuplicateFieldName) && !pDuplicateDataRow.IsNull(myDuplicateFieldName)) {
                                myParameterValue = pDuplicateDataRow[myDuplicateFieldName];
                            }
                        }
                        catch (Exception) {
                        }
                    }
                    myDbCommand.Parameters.Add(myParameterName, myParameterValue);
                }
            }
            // For example: insert into T (_parent,[Name],[Qty]) values (5,@Field1,@Field2), where
            // the id values are literal numbers and the field values are parameters.
            myDbCommand.CommandText = string.Format("insert into {0} ({1}) values ({2})", pTable.GetTableName(), string.Join(",", myColumnNameList.ToArray()), string.Join(",", myColumnParameterList.ToArray()));
            BookSQLCommand myBookSQLCommand = new BookSQLCommand(myDbCommand, true);
            DataTable myTable = new DataTable();
            int myAutoIncrementAutoID = 0;
            // Clearing the list first makes sure a later RollbackDefaultValue undoes only the
            // counters taken for this record.
            RollbackStatementList.Clear();
            using (BookSQL myBookSql = pBookDB.GetBookSql(true)) {
                myDbCommand.Connection = myBookSql.Connection;
                BookSQLCommandResult myBookSQLCommandResult = myBookSql.ExecuteCommand(myBookSQLCommand);
                // Only in duplicate-id mode does a failed insert return null. In the other modes
                // the code goes on and reads back whatever Identity reports.
                if (pDuplicateBothAutoID && myBookSQLCommandResult.Exception != null) {
                    return null;
                }
                myAutoIncrementAutoID = myBookSQLCommandResult.Identity;
                // ReadTable opens its own BookSQL, and the row it returns includes the $_check and
                // expression columns.
                myTable = ReadTable(pBookDB, pTable, string.Format("{0} = {1}", Book.Book.AutoIDFieldName, myBookSQLCommandResult.Identity), "");
                //update the value according to auto increment value
                if (myTable.Rows.Count > 0 && LIC.BookLicense.IsRegistered()) {
                    // The static fields let OnNumberRequest, which runs inside GetResult through
                    // the event, reach the database and the current field. Both are reset to null
                    // after the loop.
                    BookDB = pBookDB;
                    // Takes a snapshot of the new row's non-null values, leaving out Memo and
                    // Image fields, as strings. It is taken once, so an AutoIncrement evaluated
                    // later sees the earlier fields' values from before their defaults were
                    // applied.
                    Dictionary<string, string> myFieldValueList = new Dictionary<string, string>();
                    foreach (Book.Field myField in pTable.Fields.Values) {
                        if (myField.BaseType != Book.FieldBaseType.Memo && myField.BaseType != Book.FieldBaseType.Image && !myTable.Rows[0].IsNull(myField.Name)) {
                            myFieldValueList[myField.Name] = myTable.Rows[0][myField.Name].ToString();
                        }
                    }
                    //traverse through all fields to find default values
                    foreach (Book.Field myField in pTable.Fields.Values) {
                        // Only String fields act on their default options. The other type cases do
                        // nothing.
                        if (myField.DefaultOptions != null && myField.DefaultOptions.Enabled == true) {
                            BookField = myField;
                            switch (myField.BaseType) {
                                case Book.FieldBaseType.String: {
                                        if (myField.DefaultOptions.Data != null) {
                                            AutoIncrement myAutoIncrement = new AutoIncrement();
                                            // The as cast gives null when the data does not
                                            // deserialize to an AutoIncrement, and the field is
                                            // then skipped.
                                            myAutoIncrement = myAutoIncrement.Deserialize(myField.DefaultOptions.Data) as AutoIncrement;
                                            if (myAutoIncrement != null) {
                                                myAutoIncrement.FieldValueList = myFieldValueList;
                                                // Every enabled field gets a new instance with its
                                                // own handlers, so there is no need to detach them.
                                                myAutoIncrement.NumberRequest += new EventHandler<AutoIncrement.NumberRequestArgs>(OnNumberRequest);
                                                myAutoIncrement.FieldRequest += new EventHandler<AutoIncrement.FieldRequestArgs>(OnFieldRequest);
                                                string myValue = myAutoIncrement.GetResult(IsPeek);
                                                // A non-empty result is written with its quotes
                                                // doubled, on the connection opened for the insert,
                                                // and is also copied into the returned row so the
                                                // caller sees it without reloading. An empty result
                                                // leaves the value stored by the insert.
                                                if (!string.IsNullOrEmpty(myValue)) {
                                                    string myUpdateCommand = string.Format("update {0} set [{1}]='{2}' where {3}={4}", pTable.GetTableName(), myField.Name, myValue.Replace("'", "''"), Book.Book.AutoIDFieldName, myAutoIncrementAutoID);
                                                    myBookSql.ExecuteCommand(myUpdateCommand);
                                                    myTable.Rows[0][myField.Name] = myValue;
                                                }
                                            }
                                        }
                                    }
                                    break;
                                case Book.FieldBaseType.Number: {
                                    }
                                    break;
                                case Book.FieldBaseType.DateTime: {
                                    }
                                    break;
                                case Book.FieldBaseType.Boolean: {
                                    }
                                    break;
                                case Book.FieldBaseType.Image: {
                                    }
                                    break;
                                case Book.FieldBaseType.Memo: {
                                    }
                                    break;
                            }
                        }
                    }
                    BookField = null;
                    BookDB = null;
                }
                return myTable;
            }
        }
        /// <summary>
        /// Hands out the next counter for BookField and the requested reset pattern. If a _patterns
        /// row exists, it returns PAT_NextValue and increments the stored value. Otherwise it
        /// returns 1 and inserts a row with next value 2. Unless e.IsPeek is set, the change runs
        /// and a matching decrement is queued. For example, stored 5 gives Number 5, stores 6, and
        /// a rollback brings it back to 5.
        /// </summary>
        static void OnNumberRequest(object sender, AutoIncrement.NumberRequestArgs e) {
            if (BookDB != null) {
                DataTable myDataTable = new DataTable();
                // BookField is used without a null check, so this relies on WriteEmptyRecord
                // setting it together with BookDB.
                int myTableIndex = BookField.Owner.Index;
                string myFieldName = EscapeSqlText(BookField.Name);
                string myResetPattern = EscapeSqlText(e.ResetPattern);
                string mySql = string.Format("select * from _patterns where PAT_Table_Index = {0} and PAT_FieldName = '{1}' and PAT_ResetPattern = '{2}'", myTableIndex, myFieldName, myResetPattern);
                string myRollbackStatement = "";
                using (BookSQL myBookSql = BookDB.GetBookSql(false)) {
                    myBookSql.FillDataTable(mySql, myDataTable);
                    if (myDataTable.Rows.Count > 0) {
                        // Convert.ToDecimal accepts whatever numeric type the column holds.
                        e.Number = Convert.ToDecimal(myDataTable.Rows[0]["PAT_NextValue"]);
                        mySql = string.Format("update _patterns set PAT_NextValue = PAT_NextValue + 1 where PAT_Table_Index = {0} and PAT_FieldName = '{1}' and PAT_ResetPattern = '{2}'", myTableIndex, myFieldName, myResetPattern);
                    }
                    else {
                        e.Number = 1;
                        mySql = string.Format("insert into _patterns (PAT_Table_Index,PAT_FieldName,PAT_ResetPattern,PAT_NextValue) values ({0},'{1}','{2}',{3})", myTableIndex, myFieldName, myResetPattern, e.Number + 1);
                    }
                    // The decrement is the same for both paths. After a first-time insert of next
                    // value 2, a rollback sets it to 1, so the same number is handed out again.
                    myRollbackStatement = string.Format("update _patterns set PAT_NextValue = PAT_NextValue - 1 where PAT_Table_Index = {0} and PAT_FieldName = '{1}' and PAT_ResetPattern = '{2}'", myTableIndex, myFieldName, myResetPattern);
                    // A peek request sets e.Number but writes nothing and queues no rollback.
                    if (!e.IsPeek) {
                        myBookSql.ExecuteCommand(mySql);
                        if (!string.IsNullOrEmpty(myRollbackStatement)) {
                            RollbackStatementList.Add(myRollbackStatement);
                        }
                    }

                }
            }
        }
        static void OnFieldRequest(object sender, AutoIncrement.FieldRequestArgs e) {

        }
        /// <summary>
        /// Replays the queued decrements in order on one BookSQL, then empties the list. An empty
        /// list does nothing, and a second call has nothing left to undo.
        /// </summary>
        public static void RollbackDefaultValue(BookDB pBookDB) {
            if (RollbackStatementList.Count > 0) {
                using (BookSQL myBookSql = pBookDB.GetBookSql(true)) {
                    foreach (string myStatement in RollbackStatementList) {
                        myBookSql.ExecuteCommand(myStatement);
                    }
                }
                RollbackStatementList.Clear();
            }
        }
        /// <summary>
        /// Detaches a table from its parent. It sets TBL_ParentIndex to 0 in _tables and, only when
        /// that command reports no exception, sets the parent id of every row to 0 and updates the
        /// in-memory ParentTableIndex, so memory changes only after the database has accepted the
        /// detach.
        /// </summary>
        public static void FreeDetailTable(BookDB pBookDB, Book.Table pTable) {
            BookSQLCommandResult myBookSQLCommandResult = null;
            using (BookSQL myBookSql = pBookDB.GetBookSql(true)) {
                myBookSQLCommandResult = myBookSql.ExecuteCommand(string.Format("update _tables set TBL_ParentIndex = 0 where TBL_Index = {0}", pTable.Index));
            }
            if (myBookSQLCommandResult.Exception == null) {
                UpdateField(pBookDB, pTable.GetTableName(), Book.Book.AutoIDParentFieldName, 0, null);
                pTable.ParentTableIndex = 0;
            }
        }
        /// <summary>
        /// Resolves the table name from the field's owner, then forwards.
        /// </summary>
        public static void UpdateField(BookDB pBookDB, Book.Field pField, object pValue, DataRow pDataRow) {
            UpdateField(pBookDB, pField.Owner.GetTableName(), pField.Name, pValue, pDataRow);
        }
        public static void UpdateField(BookDB pBookDB, string pTableName, string pFieldName, object pValue, DataRow pDataRow) {
            VistaDB.Provider.VistaDBCommand myDbCommand = new VistaDB.Provider.VistaDBCommand();
            string myParameterName = "@Field1";
            object myParameterValue = pValue;
            myDbCommand.Parameters.Add(myParameterName, myParameterValue);

            if (pDataRow == null) {
                myDbCommand.CommandText = string.Format("update {0} set [{1}] = {2}", pTableName, pFieldName, myParameterName);
            }
            else {
                long myAutoID = (long)pDataRow[Book.Book.AutoIDFieldName];
                myDbCommand.CommandText = string.Format("update {0} set [{1}] = {2} where [{3}] = {4}", pTableName, pFieldName, myParameterName, Book.Book.AutoIDFieldName, myAutoID);
            }
            BookSQLCommand myBookSQLCommand = new BookSQLCommand(myDbCommand, false);
            using (BookSQL myBookSql = pBookDB.GetBookSql(true)) {
                myDbCommand.Connection = myBookSql.Connection;
                myBookSql.ExecuteCommand(myBookSQLCommand);
            }
        }
        /// <summary>
        /// Writes every field value from the row by parameter, except the two id columns and
        /// $_check, and does nothing for a null row. The row must have a column for each table
        /// field, or the indexer throws, and computed Expression columns are written back as plain
        /// values.
        /// </summary>
        public static void UpdateRow(BookDB pBookDB, Book.Table pTable, DataRow pDataRow) {
            if (pDataRow == null) {
                return;
            }
            List<string> myColumnParameterList = new List<string>();
            VistaDB.Provider.VistaDBCommand myDbCommand = new VistaDB.Provider.VistaDBCommand();
            int myParameterIndex = 1;
            foreach (Book.Field myField in pTable.Fields.Values) {
                string myColumnName = myField.Name;
                if (string.Compare(myColumnName, Book.Book.AutoIDFieldName, true) != 0 &&
                    string.Compare(myColumnName, Book.Book.AutoIDParentFieldName, true) != 0 &&
                    string.Compare(myColumnName, "$_check", true) != 0) {
                    string myParameterName = "@Field" + myParameterIndex.ToString();
                    object myParameterValue = pDataRow[myColumnName];
                    myDbCommand.Parameters.Add(myParameterName, myParameterValue);
                    myColumnParameterList.Add(string.Format("[{0}] = {1}", myColumnName, myParameterName));
                    myParameterIndex++;
                }
            }
            // The unboxing cast needs the row's auto id to be stored as a long.
            long myAutoID = (long)pDataRow[Book.Book.AutoIDFieldName];
            myDbCommand.CommandText = string.Format("update {0} set {1} where [{2}] = {3}", pTable.GetTableName(), string.Join(",", myColumnParameterList.ToArray()), Book.Book.AutoIDFieldName, myAutoID);
            BookSQLCommand myBookSQLCommand = new BookSQLCommand(myDbCommand, false);
            using (BookSQL myBookSql = pBookDB.GetBookSql(true)) {
                myDbCommand.Connection = myBookSql.Connection;
                myBookSql.ExecuteCommand(myBookSQLCommand);
            }
        }
        public static void UpdateFieldList(BookDB pBookDB, string pTableName, Dictionary<string, object> pValue, DataRow pDataRow) {
            List<string> myColumnParameterList = new List<string>();
            VistaDB.Provider.VistaDBCommand myDbCommand = new VistaDB.Provider.VistaDBCommand();
            int myParameterIndex = 1;
            foreach (string myColumnName in pValue.Keys) {
                string myParameterName = "@Field" + myParameterIndex.ToString();
                object myParameterValue = pValue[myColumnName];
                myDbCommand.Parameters.Add(myParameterName, myParameterValue);
                myColumnParameterList.Add(string.Format("[{0}] = {1}", myColumnName, myParameterName));
                myParameterIndex++;
            }
            if (pDataRow == null) {
                myDbCommand.CommandText = string.Format("update {0} set {1}", pTableName, string.Join(",", myColumnParameterList.ToArray()));
            }
            else {
                long myAutoID = (long)pDataRow[Book.Book.AutoIDFieldName];
                myDbCommand.CommandText = string.Format("update {0} set {1} where [{2}] = {3}", pTableName, string.Join(",", myColumnParameterList.ToArray()), Book.Book.AutoIDFieldName, myAutoID);
            }
            BookSQLCommand myBookSQLCommand = new BookSQLCommand(myDbCommand, false);
            using (BookSQL myBookSql = pBookDB.GetBookSql(true)) {
                myDbCommand.Connection = myBookSql.Connection;
                myBookSql.ExecuteCommand(myBookSQLCommand);
            }
        }
        /// <summary>
        /// The caller supplies the whole set clause with its own parameter names, and pParameters
        /// binds them. Entries whose value is null are not added as parameters.
        /// </summary>
        public static void UpdateFieldList(BookDB pBookDB, string pTableName, string pCommand, Dictionary<string, object> pParameters, DataRow pDataRow) {
            VistaDB.Provider.VistaDBCommand myDbCommand = new VistaDB.Provider.VistaDBCommand();
            if (pDataRow == null) {
                myDbCommand.CommandText = string.Format("update {0} set {1}", pTableName, pCommand);
            }
            else {
                long myAutoID = (long)pDataRow[Book.Book.AutoIDFieldName];
                myDbCommand.CommandText = string.Format("update {0} set {1} where [{2}] = {3}", pTableName, pCommand, Book.Book.AutoIDFieldName, myAutoID);
            }
            foreach (string myParameterName in pParameters.Keys) {
                if (pParameters[myParameterName] != null) {
                    myDbCommand.Parameters.Add(myParameterName, pParameters[myParameterName]);
                }
            }
            BookSQLCommand myBookSQLCommand = new BookSQLCommand(myDbCommand, false);
            using (BookSQL myBookSql = pBookDB.GetBookSql(true)) {
                myDbCommand.Connection = myBookSql.Connection;
                myBookSql.ExecuteCommand(myBookSQLCommand);
            }
        }
        /// <summary>
        /// Deletes the record by its auto id and then its tag, both on one BookSQL. The row must
        /// hold the id as a long.
        /// </summary>
        public static void DeleteRecord(BookDB pBookDB, Book.Table pTable, DataRow pDataRow) {
            long myAutoID = (long)pDataRow[Book.Book.AutoIDFieldName];
            string mySql = string.Format("delete from {0} where {1}={2}", pTable.GetTableName(), Book.Book.AutoIDFieldName, myAutoID);
            using (BookSQL myBookSql = pBookDB.GetBookSql(true)) {
                myBookSql.ExecuteCommand(mySql);
                //then delete those tag
                myBookSql.ExecuteCommand(string.Format("delete from _tags where TAG_TBL_Index = {0} and TAG_Data_auto_id = {1}", pTable.Index, myAutoID));
            }
        }
        /// <summary>
        /// Same as the DataRow overload, but takes the auto id directly.
        /// </summary>
        public static void DeleteRecord(BookDB pBookDB, Book.Table pTable, long pAutoID) {
            string mySql = string.Format("delete from {0} where {1}={2}", pTable.GetTableName(), Book.Book.AutoIDFieldName, pAutoID);
            using (BookSQL myBookSql = pBookDB.GetBookSql(true)) {
                myBookSql.ExecuteCommand(mySql);
                //then delete those tag
                myBookSql.ExecuteCommand(string.Format("delete from _tags where TAG_TBL_Index = {0} and TAG_Data_auto_id = {1}", pTable.Index, pAutoID));
            }
        }

        /// <summary>
        /// True when a row with that auto id exists. The query selects only the id column.
        /// </summary>
        public static bool CheckRecordExist(BookDB pBookDB, Book.Table pTable, long pAutoID) {
            string mySql = string.Format("select {1} from {0} where {1}={2}", pTable.GetTableName(), Book.Book.AutoIDFieldName, pAutoID);
            DataTable myDataTable = new DataTable();
            using (BookSQL myBookSql = pBookDB.GetBookSql(true)) {
                myBookSql.FillDataTable(mySql, myDataTable);
            }
            return myDataTable.Rows.Count > 0;
        }

        /// <summary>
        /// ORs together one or more conditions per field of each enabled type. Only the columns of
        /// searched types are selected, plus date parts for date fields. For example, "5" with
        /// numbers and dates enabled matches Qty = 5 or a year, month or day of 5, or a weekday or
        /// month name containing "5". With no conditions, where 1=0 returns the columns and no
        /// rows.
        /// </summary>
        public static DataTable SearchTable(BookDB pBookDB, Book.Table pTable, string pWhereValue, bool pSearchString, bool pSearchNumber, bool pSearchDate , bool pSearchBoolean) {
            List<string> myColumnList = new List<string>();
            List<string> myConditionList = new List<string>();
            myColumnList.Add(Book.Book.AutoIDFieldName);
            myColumnList.Add(Book.Book.AutoIDParentFieldName);
            string myEscapedValue = EscapeSqlText(pWhereValue);
            foreach (Book.Field myField in pTable.Fields.Values){
                switch (myField.BaseType) {
                    case Book.FieldBaseType.String: {
                            if (pSearchString) {
                                myColumnList.Add(string.Format("{0}", GetFieldSQLExpression(myField)));
                                // Matches text anywhere in the value. Because the escaped value
                                // sits inside a LIKE pattern, a % or _ typed by the user still
                                // acts as a wildcard.
                                myConditionList.Add(string.Format("#[{0}] like '%{1}%'", myField.Name, myEscapedValue));
                            }
                        }
                        break;
                    case Book.FieldBaseType.Number: {
                            if (pSearchNumber) {
                                myColumnList.Add(string.Format("{0}", GetFieldSQLExpression(myField)));
                                decimal myNum = 0;
                                if (decimal.TryParse(pWhereValue, out myNum)) {
                                    // The number is written with InvariantCulture so the SQL
                                    // always uses a dot, e.g. 1,5 parsed in a comma-decimal
                                    // culture is written as 1.5.
                                    myConditionList.Add(string.Format("#[{0}] = {1}", myField.Name, myNum.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                                }
                            }
                        }
                        break;
                    case Book.FieldBaseType.DateTime: {
                            if (pSearchDate) {
                                myColumnList.Add(string.Format("{0}", GetFieldSQLExpression(myField)));
                                // These extra columns give the year, month, day, weekday name and
                                // month name of each date field, named like Due_year or Due_month.
                                myColumnList.Add(string.Format("DATEPART(year,{0}) as [{1}_year]", GetFieldSQLExpression(myField), myField.Name));
                                myColumnList.Add(string.Format("DATEPART(month,{0}) as [{1}_month]", GetFieldSQLExpression(myField), myField.Name));
                                myColumnList.Add(string.Format("DATEPART(day,{0}) as [{1}_day]", GetFieldSQLExpression(myField), myField.Name));
                                myColumnList.Add(string.Format("DATEName(weekday,{0}) as [{1}_weekday]", GetFieldSQLExpression(myField), myField.Name));
                                myColumnList.Add(string.Format("DATEName(month,{0}) as [{1}_monthname]", GetFieldSQLExpression(myField), myField.Name));
                                DateTime myDateTime = new DateTime();
                                if (DateTime.TryParse(pWhereValue, out myDateTime)) {
                                    // The comparison uses the user's escaped text, not the parsed
                                    // date, so the database reads the date from the text as typed.
                                    myConditionList.Add(string.Format("#[{0}] = '{1}'", myField.Name, myEscapedValue));
                                }
                                decimal myNum = 0;
                                // A number is tried as a year, a month and a day at once, e.g. 3
                                // matches any date in March, on the 3rd, or in year 3.
                                if (decimal.TryParse(pWhereValue, out myNum)) {
                                    myConditionList.Add(string.Format("DATEPART(year, #[{0}]) = {1}", myField.Name, myNum.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                                    myConditionList.Add(string.Format("DATEPART(month, #[{0}]) = {1}", myField.Name, myNum.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                                    myConditionList.Add(string.Format("DATEPART(day, #[{0}]) = {1}", myField.Name, myNum.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                                }
                                // Name matching is added whenever dates are searched, even when
                                // the value is not a date or a number, e.g. "mon" matches Monday
                                // and any month name containing it.
                                myConditionList.Add(string.Format("DATEName(weekday, #[{0}]) like '%{1}%'", myField.Name, myEscapedValue));
                                myConditionList.Add(string.Format("DATEName(month, #[{0}]) like '%{1}%'", myField.Name, myEscapedValue));
                            }
                        }
                        break;
                    case Book.FieldBaseType.Boolean: {
                            if (pSearchBoolean) {
                                myColumnList.Add(string.Format("{0}", GetFieldSQLExpression(myField)));
                                bool myBool = false;
                                if (Boolean.TryParse(pWhereValue, out myBool)) {
                                    // string.Format writes the bool as True or False.
                                    myConditionList.Add(string.Format("#[{0}] = {1}", myField.Name, myBool));
                                }
                            }
                        }
                        break;
                    case Book.FieldBaseType.Image: {
                        }
                        break;
                    case Book.FieldBaseType.Memo: {
                        }
                        break;
                }
            }
            string mySql = "";
            if (myConditionList.Count <= 0) {
                mySql = string.Format("select false as [$_check], {0} from {1} where 1=0", string.Join(",", myColumnList.ToArray()), pTable.GetTableName());
            }
            else {
                mySql = string.Format("select false as [$_check], {0} from {1} where {2}", string.Join(",", myColumnList.ToArray()), pTable.GetTableName(), string.Join(" or ", myConditionList.ToArray()));
            }
            DataTable myDataTable = new DataTable();
            using (BookSQL myBookSql = pBookDB.GetBookSql(false)) {
                myBookSql.FillDataTable(mySql, myDataTable);
                return myDataTable;
            }
        }
        /// <summary>
        /// Replaces each [FieldName] in pFormat with the row's value, formatted by DisplayFormat
        /// when one is set. String and Memo values are wrapped in pQuote, and when pCopyMemo is
        /// false a Memo becomes just two quotes. Images and nulls become empty text without quotes.
        /// Fields missing from the row keep their placeholder. For example, "Hi [Name]" with quote
        /// "'" and Name Ann gives "Hi 'Ann'".
        /// </summary>
        public static string Merge(Book.Table pTable, DataRow pDataRow, string pFormat, string pQuote, bool pCopyMemo) {
            if (pDataRow == null) {
                return "";
            }
            string myText = pFormat;
            foreach (Book.Field myField in pTable.Fields.Values) {
                string mySearchString = "[" + myField.Name + "]";
                if (pDataRow.Table.Columns.Contains(myField.Name)) {
                    string myValue = "";
                    if (myField.BaseType != Book.FieldBaseType.Image && !pDataRow.IsNull(myField.Name)) {
                        if (string.IsNullOrEmpty(myField.DisplayFormat)) {
                            myValue = pDataRow[myField.Name].ToString();
                        }
                        else {
                            // The display format is placed inside the composite format item, e.g.
                            // format "0.00" with value 3 gives "3.00".
                            myValue = string.Format("{0:" + myField.DisplayFormat + "}", pDataRow[myField.Name]);
                        }
                        if (myField.BaseType == Book.FieldBaseType.String || myField.BaseType == Book.FieldBaseType.Memo) {
                            myValue = pQuote + myValue + pQuote;
                        }
                        if (!pCopyMemo && myField.BaseType == Book.FieldBaseType.Memo) {
                            myValue = pQuote + pQuote;
                        }
                    }
                    // Replace changes every occurrence of the placeholder, and a replaced value
                    // that holds another field's placeholder can be replaced again by a later
                    // field.
                    myText = myText.Replace(mySearchString, myValue);
                }
            }

            return myText;
        }
    }
}

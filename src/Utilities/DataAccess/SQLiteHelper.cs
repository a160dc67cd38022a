/*
 * Keeps one SQLite connection, opened in the constructor, and runs text commands on it with
 * positional parameters. Every query method takes the shared lock, so only one command uses the
 * connection at a time. Results come back as a DataSet, the first row, a scalar or an affected-row
 * count. ExecutePager counts the rows of a query and then fills one page of it. ExecuteTransaction
 * runs a batch of statements under one transaction. Dispose closes and releases the connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace RALLAREN.Core.Utilities.DataAccess {
	public class SQLiteHelper : IDisposable {
		protected SQLiteConnection _connection;
		/// <summary>
		/// Shared lock object guarding the single connection across every execute method and
		/// Dispose.
		/// </summary>
		private object _synObj = new object();

		public SQLiteHelper(string datasource,string password) {
			SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
			builder.DataSource = datasource;
			builder.Password = password;

			_connection = new SQLiteConnection(builder.ToString());
			_connection.Open();
		}
		/// <summary>
		/// Parameters get empty names, so they bind by position in the order of p. A null p adds no
		/// parameters.
		/// </summary>
		private void PrepareCommand(SQLiteCommand cmd,string cmdText,params object[] p) {
			cmd.Parameters.Clear();
			cmd.Connection = _connection;
			cmd.CommandText = cmdText;
			cmd.CommandType = System.Data.CommandType.Text;
			cmd.CommandTimeout = 30;

			if(p != null) {
				foreach(object o in p) {
					cmd.Parameters.AddWithValue(string.Empty,o);
				}
			}
		}

		public DataSet ExecuteDataset(string cmdText,params object[] p) {
			DataSet result = new DataSet();

			lock(_synObj) {
				using(SQLiteCommand cmd = new SQLiteCommand()) {
					PrepareCommand(cmd,cmdText,p);
					using(SQLiteDataAdapter da = new SQLiteDataAdapter(cmd)) {
						da.Fill(result);
					}
				}
			}

			return result;
		}
		/// <summary>
		/// Returns null when the result has no table or the first table has no rows.
		/// </summary>
		public DataRow ExecuteDataRow(string cmdText,params object[] p) {
			DataSet ds = ExecuteDataset(cmdText,p);
			if(ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
				return ds.Tables[0].Rows[0];
			
			return null;
		}
		public int ExecuteNonQuery(string cmdText,params object[] p) {
			using(SQLiteCommand cmd = new SQLiteCommand()) {
				lock(_synObj) {
					PrepareCommand(cmd,cmdText,p);
					return cmd.ExecuteNonQuery();
				}
			}
		}
		public object ExecuteScalar(string cmdText,params object[] p) {
			using(SQLiteCommand cmd = new SQLiteCommand()) {
				lock(_synObj) {
					PrepareCommand(cmd,cmdText,p);
					return cmd.ExecuteScalar();
				}
			}
		}
		/// <summary>
		/// The scalar call re-enters the same lock, which works because Monitor locks are
		/// reentrant. The count wraps cmdText as a subquery, and p is passed to both the count and
		/// the page query.
		/// </summary>
		public DataSet ExecutePager(ref int recordCount,int pageIndex,int pageSize,string cmdText,params object[] p) {
			DataSet result = new DataSet();

			lock(_synObj) {
				recordCount = int.Parse(this.ExecuteScalar(string.Format("Select count(*) From ({0})",cmdText),p).ToString());

				// A non-positive size or index returns every row as page 1.
				if(pageSize <= 0 || pageIndex <= 0) {
					pageSize = recordCount; pageIndex = 1;
				}

				using(SQLiteCommand cmd = new SQLiteCommand()) {
					PrepareCommand(cmd,cmdText,p);
					using(SQLiteDataAdapter da = new SQLiteDataAdapter(cmd)) {
						// Example: pageIndex 3 and pageSize 10 skip 20 records and keep up to 10,
						// in a table named "result".
						da.Fill(result,(pageIndex - 1) * pageSize,pageSize,"result");
					}
				}
			}

			return result;
		}
		/// <summary>
		/// Null entries are skipped. An entry with parameter lists runs its SQL once per list, so
		/// Tag holds only the last run's result. An entry without lists runs once with no
		/// parameters.
		/// </summary>
		public void ExecuteTransaction(params TransactionSQL[] tranSQLs) {
			
			lock(_synObj) {
				using(SQLiteTransaction tran = _connection.BeginTransaction()) {
					try {
						foreach(TransactionSQL tranSQL in tranSQLs) {
							if(tranSQL == null) continue;
							SQLiteCommand cmd = null;

							if(tranSQL.Params.Count > 0) {
								foreach(IEnumerable<object> pl in tranSQL.Params) {
									using(cmd = _connection.CreateCommand()) {

										cmd.Transaction = tran;
										cmd.CommandText = tranSQL.SQL;
										cmd.CommandType = CommandType.Text;
										cmd.CommandTimeout = 30;
										cmd.Parameters.Clear();

										if(pl != null) {
											foreach(object p in pl) {
												cmd.Parameters.AddWithValue(string.Empty,p);
											}
										}

										switch(tranSQL.Action) {
											case TransactionAction.ExecuteDataset:
												using(SQLiteDataAdapter da = new SQLiteDataAdapter(cmd)) {
													DataSet ds = new DataSet();
													da.Fill(ds);
													tranSQL.Tag = ds;
												}
												break;
											case TransactionAction.ExecuteDataRow:
												using(SQLiteDataAdapter da = new SQLiteDataAdapter(cmd)) {
													DataSet ds = new DataSet();
													da.Fill(ds);
													// When the query returns no rows, Tag keeps its
													// previous value.
													if(ds.Tables[0].Rows.Count > 0)
														tranSQL.Tag = ds.Tables[0].Rows[0];
												}
												break;
											case TransactionAction.ExecuteScalar:
												tranSQL.Tag = cmd.ExecuteScalar();
												break;
											default:
												cmd.ExecuteNonQuery();
												break;
										}
									}
								}
								continue;
							}

							using(cmd = _connection.CreateCommand()) {
								cmd.Transaction = tran;
								cmd.CommandText = tranSQL.SQL;
								cmd.CommandType = CommandType.Text;
								cmd.CommandTimeout = 30;
								cmd.Parameters.Clear();

								switch(tranSQL.Action) {
									case TransactionAction.ExecuteDataset:
										using(SQLiteDataAdapter da = new SQLiteDataAdapter(cmd)) {
											DataSet ds = new DataSet();
											da.Fill(ds);
											tranSQL.Tag = ds;
										}
										break;
									case TransactionAction.ExecuteDataRow:
										using(SQLiteDataAdapter da = new SQLiteDataAdapter(cmd)) {
											DataSet ds = new DataSet();
											da.Fill(ds);
											if(ds.Tables[0].Rows.Count > 0)
												tranSQL.Tag = ds.Tables[0].Rows[0];
										}
										break;
									case TransactionAction.ExecuteScalar:
										tranSQL.Tag = cmd.ExecuteScalar();
										break;
									default:
										cmd.ExecuteNonQuery();
										break;
								}
							}
						}//End foreach

						// Commit happens only after every statement has succeeded. Any exception
						// rolls back the whole batch and is rethrown.
						tran.Commit();

					} catch {
						tran.Rollback();
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Closing under the lock waits for a running command to finish. Nulling the field makes a
		/// second Dispose do nothing.
		/// </summary>
		public void Dispose() {
			if(_connection != null) {

				if(_connection.State == ConnectionState.Open) {
					lock(_synObj) {
						_connection.Close();
					}
				}

				_connection.Dispose();
				_connection = null;
			}
		}
	}
}

/*
 * Copies the rows of a fixed list of tables from a Firebird database file into SQL Server through
 * the shared static DBShell.Translator connection. The button handler lets the user pick a file,
 * opens it as Firebird, recounts rows for the total bar and starts the background worker. Work
 * first reads every table into DB_table and DataTableItem objects keyed by the Firebird ID. It
 * then switches Translator to SQL Server and issues one INSERT per row, keeping the new identity
 * so that later rows can rewrite their reference columns. Progress reaches the UI as ProgressItem
 * objects, and completion closes the connection and re-enables the controls.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Data.OleDb;
using System.Linq;
using System.Windows.Forms;
using DBShell;

namespace fromFBtoMSSQL {
	/// <summary>
	/// Each state is a separate bit, but the progress handler compares with ==, so each report
	/// carries exactly one state.
	/// </summary>
	enum ProgressState {
		NextTable = 1,
		GettingFromFB = 2,
		Importing = 4,
		GettingEnded = 8
	}
	/// <summary>
	/// Payload passed as UserState of ReportProgress; a tableIndex of -1 makes the progress handler
	/// ignore the report.
	/// </summary>
	class ProgressItem {
		public int RowsCompleted = 0;
		public int tableRowsCount = 0;
		public int tableIndex = -1;
		public ProgressState State = ProgressState.NextTable;
	}

	public partial class MigrationForm : Form {
		/// <summary>
		/// Filled by Work on the worker thread and read back by GetValueForReference during the
		/// import phase; cleared at the start of every run.
		/// </summary>
		List<DB_table> tables = new List<DB_table>();
		/// <summary>
		/// The order here is the order of both reading and inserting, and a reference can only be
		/// resolved to a table that was inserted earlier in this order, because msID is set only
		/// after a row's INSERT.
		/// </summary>
		readonly string[] tableNames = new string[]{"Komendanty", "Obshhezhitiya", "Bloki", "Etazhi", "Komnaty",
														"AdministrativnoePravonarushenie", "Fakultety", "Gruppy", "KategoriiProzhivayushhix",
														"Prozhivayushhie", "PasportnyeDannye", "UchastnikiNarusheniya", "Uslugi",
														"EzhemesyachnyeUslugi", "KvitanciyaObOplate", "ZHurnalNachislenijIOplat", "OrderNaZaselenie",
														"Dogovor", "Zayavlenie", "SvidetelstvoORegistracii", "ZanyatostKomnat", "Nachisleniya" };
		private string server = "";
		private string dbname = "";

		/// <summary>
		/// Sum of COUNT(ID) over all tables; it is the maximum of the total bar and the divisor of
		/// the percentage, so the bar measures inserted rows, not rows read.
		/// </summary>
		private int totalRowsCount = 0;
		private int tableRowsCount = 0;

		/// <summary>
		/// A null icon keeps the form's default icon; row counting is deferred to the Load event.
		/// </summary>
		public MigrationForm(System.Drawing.Icon ico) {
			InitializeComponent();
			this.Text = Application.ProductName + " - Миграция с FireBird на Microsoft SQL Server 2008";
			if (ico != null) Icon = ico;

			Load += new EventHandler(onload);
		}
		/// <summary>
		/// Runs on Load against whatever database Translator is then connected to, and again from
		/// the button handler after Firebird opens. It adds to totalRowsCount without resetting it,
		/// so that caller zeroes it first. Tables whose count is null or DBNull add nothing; counts
		/// 3 and 5 give a maximum of 8.
		/// </summary>
		void onload(object sender, EventArgs e)
		{
			// получить количество строк для обработки.
			object k;
			foreach( string t_name in tableNames ) {
				k = DBShell.Translator.SelectScalar( t_name, "COUNT(ID)" );
				if( k != null && !Convert.IsDBNull( k ) ) {
					totalRowsCount += Convert.ToInt32( k );
				}
			}
			// Установить максимальное значение = количеству строк для обработки.
			totalProgress.Maximum = totalRowsCount;
		}

		#region bgworker-events:
		/// <summary>
		/// Runs on a pool thread, so Work touches no controls and sends every UI change through
		/// ReportProgress.
		/// </summary>
		private void bgWorker_DoWork(object sender, DoWorkEventArgs e) {
			Work( sender as BackgroundWorker, e );
		}

		/// <summary>
		/// Runs on the UI thread. Only Importing reports move the total bar, one step per processed
		/// row, and the label shows its share of totalRowsCount: with 8 rows and Value 3 it reads
		/// 37.50 %.
		/// </summary>
		private void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
			if( e.UserState != null ) {
				ProgressItem progress = e.UserState as ProgressItem;
				// Обработка для операции: переход к следующей таблице для обработки:
				if( progress.State == ProgressState.NextTable && progress.tableIndex >= 0 ) {
					distinctProgressLabel.Text = "Выполняется обработка таблицы «" + tableNames[progress.tableIndex] + "»";
				}
				// Обработка для операции: выборка данных из таблицы БД Firebird:
				else if( progress.State == ProgressState.GettingFromFB && progress.tableIndex >= 0 ) {
					distinctProgressLabel.Text = "Получение данных из таблицы «" + tableNames[progress.tableIndex] + "»";
				}
				else if( progress.State == ProgressState.GettingEnded && progress.tableIndex >= 0 ) {
					distinctProgressLabel.Text = "Получение данных из таблицы «"
						+ tableNames[ progress.tableIndex ] + "» завершено.";
				}
				// Обработка для операции: импорт данных
				else if( progress.State == ProgressState.Importing && progress.tableIndex >= 0 ) {
					distinctProgressLabel.Text = "Выполняется импорт данных таблицы «" + tableNames[progress.tableIndex] + "»";
					distinctProgressLabel.Text += string.Format( ". {0} / {1} строк", progress.RowsCompleted, progress.tableRowsCount );

					// Keeps Value within Maximum when more rows are processed than were counted,
					// since setting Value above Maximum throws.
					if( totalProgress.Value + 1 <= totalProgress.Maximum ) {
						totalProgress.Value += 1;
					}

					totalProgressLabel.Text = "Всего выполнено: " + ( ((double)totalProgress.Value * 100 / totalRowsCount).ToString("0.00") ) + " %";
				}
			}
		}

		/// <summary>
		/// An error takes precedence over cancellation in the message shown.
		/// </summary>
		private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			string msg = "";
			MessageBoxIcon icon = MessageBoxIcon.None;

			if ( e.Error != null ) {
				msg = "При выполнении операции возникла ошибка.";
				icon = MessageBoxIcon.Warning;
			} else if ( e.Cancelled ) {
				msg = "Процедура миграции с FireBird на Microsoft SQL Server 2008 отменена.";
				icon = MessageBoxIcon.Stop;
			} else if( e.Error == null ) {
				msg = "Миграция завершилась успешно.";
				icon = MessageBoxIcon.Information;
			}
			// An error may end the worker while it still reads Firebird.
			DBShell.Translator.CloseConnection();
			DBShell.Translator.DBType = DBShell.DBMS.SQLServer;
			MessageBox.Show( msg, Application.ProductName, MessageBoxButtons.OK, icon );
			btOpenAndBegin.Enabled = true;
			// The button handler hid the control box for the run; restoring it here lets the form
			// be closed again.
			ControlBox = true;
		}
		#endregion

		/// <summary>
		/// Two phases: every table is read from Firebird into memory, then every table is inserted
		/// into SQL Server. Cancellation is checked per table, row and column; once set,
		/// CancellationPending stays true, so a cancel during reading still switches to SQL Server
		/// and then returns at the first import check without inserting anything.
		/// </summary>
		private void Work( BackgroundWorker worker, DoWorkEventArgs e ) {
			tables.Clear();
			foreach ( string tableName in tableNames ) {
				if( worker.CancellationPending ) {
					e.Cancel = true;
					break;
				}

				// The table is added even when its count is null, so later lookups by name find it
				// with no items.
				DB_table tbl = new DB_table { TableName = tableName, RowsCount = 0 };
				tables.Add( tbl );
				int rows_c = 0;

				// A null or DBNull count skips the whole table: no rows are read and no progress
				// is reported for it.
				object count = DBShell.Translator.SelectScalar( tableName, "COUNT(ID)" );
				if( count != null && !Convert.IsDBNull( count ) ) {
					rows_c = Convert.ToInt32( count );
					tbl.RowsCount = rows_c;
					// set progress - begin table processing:
					worker.ReportProgress( 1, new ProgressItem {
						RowsCompleted = 0,
						tableRowsCount = rows_c,
						tableIndex = GetIndexOfTableNames( tableName ),
						State = ProgressState.NextTable
					} );

					// получить содержимое таблицы:
					DataTable dTable = DBShell.Translator.SelectTable( tableName, new string[] { "*" } );

					if( dTable != null && !Convert.IsDBNull( dTable ) && dTable.Rows.Count > 0 ) {
						foreach( DataRow row in dTable.Rows ) {
							if( worker.CancellationPending ) {
								e.Cancel = true;
								break;
							}

							DataTableItem it = new DataTableItem();
							// сохраняем каждую строку в свою переменную для идентификации - uniqueness.
							if( dTable.Columns.Contains( "ID" ) ) {
								it.fbID = Convert.ToInt32( row["ID"] );
								foreach( DataColumn col in dTable.Columns ) {
									if( worker.CancellationPending ) {
										e.Cancel = true;
										break;
									}

									if( col.ColumnName != "ID" ) {
										// Matched case-insensitively and stored as true only when
										// the value's text is "1".
										if( col.ColumnName.ToLower() == "provodka" ) {
											// bool
											bool val_bool = ( row[col.ColumnName].ToString() == "1" );
											it.data.Add( col.ColumnName, val_bool );
										}
										else if( row.IsNull( col ) && col.DataType != typeof( string ) ) {
											continue; // left out of the INSERT, so it stays NULL.
										}
										else if( col.DataType == typeof( DateTime ) ) {
											// DateTime
											DateTime val_dt = Convert.ToDateTime( row[col.ColumnName] );

											it.data.Add( col.ColumnName, val_dt );
										}
										else if( col.DataType == typeof( byte[] ) ) {
											// byte[]
											continue; // any new value will not be saved.
										}
										else if( col.DataType == typeof( Decimal ) ) {
											// decimal
											decimal val_dec = Convert.ToDecimal( row[col.ColumnName] );
											it.data.Add( col.ColumnName, val_dec );
										}
										else if( col.DataType == typeof( int ) ) {
											int val_int = Convert.ToInt32( row[col.ColumnName] );
											it.data.Add( col.ColumnName, val_int );
										}
										else {
											// string
											string val_string = row[col.ColumnName].ToString();
											it.data.Add( col.ColumnName, val_string );
										}
									}
								}// end foreach.

								tbl.Items.Add( it );
							}

							// RowsCompleted is the 1-based position of the row in the result; the
							// handler shows only the table name for this state.
							worker.ReportProgress( 2, new ProgressItem {
								RowsCompleted = dTable.Rows.IndexOf( row ) + 1,
								tableRowsCount = rows_c,
								tableIndex = GetIndexOfTableNames( tableName ),
								State = ProgressState.GettingFromFB
							} );
						}// end - table's rows were received.
					}

					// set progress - getting from FB was ended for table with tableIndex:
					worker.ReportProgress( 0, new ProgressItem {
						RowsCompleted = 0,
						tableRowsCount = rows_c,
						tableIndex = GetIndexOfTableNames( tableName ), // включить правильное имя для обработки.
						State = ProgressState.GettingEnded
					} );
				}// end - if count not null.
			}// end foreach.

			#region sql server
			// закрыть соединение с БД firebird и переключиться на SQL Server:
			DBShell.Translator.CloseConnection();
			// From here every Translator call made by the import loop targets SQL Server.
			DBShell.Translator.DBType = DBShell.DBMS.SQLServer;

			// for each found table load its content to DB SQL Server:
			foreach( string tableName in tableNames ) {
				if( worker.CancellationPending ) {
					e.Cancel = true;
					return;
				}

				// Every name got a DB_table in the first phase unless that phase was cancelled,
				// and then the check above has already returned, so tb is found.
				DB_table tb = tables.Find( delegate( DB_table tb1 ) { return tb1.TableName == tableName; } );
				worker.ReportProgress( 1, new ProgressItem {
					RowsCompleted = 0,
					tableRowsCount = tb.RowsCount,
					tableIndex = GetIndexOfTableNames( tableName ), // включить правильное имя для обработки.
					State = ProgressState.NextTable
				} );
				Application.DoEvents();

				// выполним экспорт строк таблицы:
				for( int j = 0; j < tb.Items.Count; j++ ) {
					DataTableItem item = tb.Items[j];
					string insertCommand = "INSERT INTO " + tb.TableName + "(";
					string columns = "";
					string values = "";

					if( worker.CancellationPending ) {
						e.Cancel = true;
						return;
					}

					// Hashtable order is not insertion order, but columns and values are appended
					// in the same pass, so they stay aligned.
					foreach( string col in item.data.Keys ) {
						columns += col + ",";
						var val = item.data[col];

						// Stored as a bool in the first phase and written back as the literal '1'
						// or '0'.
						if( col.ToLower() == "provodka" ) {
							values += "'" + ( ( Convert.ToBoolean( val ) ) ? "1" : "0" ) + "',";
						}
						else if( col.ToLower() == "forkey" ) {
						    switch( tableName ) {
                                case "PasportnyeDannye":
                                case "EzhemesyachnyeUslugi": {
                                        values += "'" + GetValueForReference( "Prozhivayushhie", val ) + "',";
                                        break;
                                    }
                                case "Nachisleniya": {
                                        values += "'" + GetValueForReference( "KvitanciyaObOplate", val ) + "',";
                                        break;
                                    }
                                case "UchastnikiNarusheniya": {
                                        values += "'" + GetValueForReference( "AdministrativnoePravonarushenie", val ) + "',";
                                        break;
                                    }
						    }
						}
						else if( col.Contains( "Id" ) ) { // Ссылка:
							switch( col ) {
								case "IdProzhivayushhego": {
										values += "'" + GetValueForReference( "Prozhivayushhie", val ) + "',";
										break;
									}
								case "IdOrdera": {
										values += "'" + GetValueForReference( "OrderNaZaselenie", val ) + "',";
										break;
									}
								case "IdDogovora": {
										values += "'" + GetValueForReference( "Dogovor", val ) + "',";
										break;
									}
								case "IdSvidetelstva": {
										values += "'" + GetValueForReference( "SvidetelstvoORegistracii", val ) + "',";
										break;
									}
								case "IdKomnaty": {
										values += "'" + GetValueForReference( "Komnaty", val ) + "',";
										break;
									}
								case "IdKomendanta": {
										values += "'" + GetValueForReference( "Komendanty", val ) + "',";
										break;
									}
								case "IdObshhezhitiya": {
										values += "'" + GetValueForReference( "Obshhezhitiya", val ) + "',";
										break;
									}
								case "IdBloka": {
										values += "'" + GetValueForReference( "Bloki", val ) + "',";
										break;
									}
								case "IdEtazha": {
										values += "'" + GetValueForReference( "Etazhi", val ) + "',";
										break;
									}
								case "IdFakulteta": {
										values += "'" + GetValueForReference( "Fakultety", val ) + "',";
										break;
									}
								case "IdGruppy": {
										values += "'" + GetValueForReference( "Gruppy", val ) + "',";
										break;
									}
								case "IdKategorii": {
										values += "'" + GetValueForReference( "KategoriiProzhivayushhix", val ) + "',";
										break;
									}
								case "IdUslugi": {
										values += "'" + GetValueForReference( "Uslugi", val ) + "',";
										break;
									}
								case "IdKvitancii": {
										values += "'" + GetValueForReference( "KvitanciyaObOplate", val ) + "',";
										break;
									}
							}
						}
						else if( val.GetType() == typeof( DateTime ) ) {
							// Dates are written as a quoted literal in a fixed format so the text
							// doesn't depend on the current culture.
							values += "'" + Convert.ToDateTime( val ).ToString( "yyyy-MM-dd HH:mm:ss" ) + "',";
						}
						else {
							// Invariant culture keeps a dot as the decimal separator, and doubling
							// single quotes keeps the literal intact: it's becomes 'it''s'.
							values += "'" + Convert.ToString( val, System.Globalization.CultureInfo.InvariantCulture ).Replace( "'", "''" ) + "',";
						}
					}

					// Trim drops the comma left after the last item.
					columns = columns.Trim( new char[] { ',' } );
					values = values.Trim( new char[] { ',' } ); // отбросить последний лишний запятой.

					insertCommand += columns + ") values (" + values + ")";

					// The identity is read only when the INSERT affected a row; msID otherwise
					// stays 0, which GetValueForReference treats as not found.
					if ( DBShell.Translator.ExecuteDDLCommand( insertCommand ) >= 1 ) {
						object result = null;

						DBShell.Translator.ExecuteScalarTextCommand( "SELECT @@IDENTITY", ref result );

						if( result != null && !Convert.IsDBNull( result ) ) {
							tb.Items[j].msID = Convert.ToInt32( result );
						}
					}

					// Reported for every item, whether or not its INSERT succeeded, so the total
					// bar advances once per stored row.
					worker.ReportProgress( 2, new ProgressItem {
						RowsCompleted = j + 1,
						tableRowsCount = tb.RowsCount,
						tableIndex = GetIndexOfTableNames( tableName ), // включить правильное имя для обработки.
						State = ProgressState.Importing
					} );
				}
			}
			#endregion
		}

		/// <summary>
		/// Finds the named table, then its item whose fbID equals the integer parsed from Value's
		/// text, and returns that item's SQL Server identity as text, or "" when no item matches or
		/// it has not been inserted.
		/// </summary>
		private string GetValueForReference(string tableName, object Value) {
			DataTableItem result_val = tables.Find(delegate(DB_table t)
			{
				return t.TableName == tableName;
			}).Items.Find(delegate(DataTableItem t_row)
			{
				return t_row.fbID == Int32.Parse(Value.ToString());
			});

			if (result_val != null && result_val.msID != 0)
				return result_val.msID.ToString();
			else
				return "";
		}

		/// <summary>
		/// Linear search returning the position in tableNames, or -1 when the name is not listed.
		/// </summary>
		private int GetIndexOfTableNames( string tn ) {
			for( int i = 0; i < tableNames.Length; i++ ) {
				if( tableNames[ i ] == tn ) return i;
			}
			return -1;
		}

		/// <summary>
		/// Cancelling the dialog stops; an existing file is accepted; a missing file shows a
		/// message and stops; an empty name shows a warning and reopens the dialog. On a successful
		/// Firebird open the counters are reset and recounted before the worker starts, and the
		/// button and control box are disabled for the run.
		/// </summary>
		private void btOpenAndBegin_Click( object sender, EventArgs e ) {
			string database_open_file_name = "";
			bool file_opened = false;

			using( OpenFileDialog opnDialog = new OpenFileDialog() ) {
				opnDialog.InitialDirectory = Environment.GetFolderPath( Environment.SpecialFolder.Personal );
				opnDialog.AutoUpgradeEnabled = true;
				opnDialog.CheckFileExists = true;
				opnDialog.DereferenceLinks = true;
				opnDialog.FilterIndex = 0;
				opnDialog.Multiselect = false;
				opnDialog.Title = Application.ProductName + " - Откыть базу данных.";
				opnDialog.Filter = "Файлы баз данных (*.FDB)|*.FDB|Все файлы (*.*)|*.*";
				while( true ) {
					if( opnDialog.ShowDialog( this ) == System.Windows.Forms.DialogResult.OK ) {
						database_open_file_name
							= Path.GetDirectoryName( opnDialog.FileName )
							+ "\\"
							+ Path.GetFileNameWithoutExtension( opnDialog.FileName )
							+ Path.GetExtension( opnDialog.FileName );
						if( !string.IsNullOrEmpty( database_open_file_name ) ) {
							if( File.Exists( database_open_file_name ) ) {
								file_opened = true;
								break;
							}

							MessageBox.Show( "Не удалось открыть файл базы данных: " + database_open_file_name + ".", Application.ProductName
								, MessageBoxButtons.OK
								, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1 );
							break;
						}

						MessageBox.Show( "Не было введено имя файла для открытия базы данных. Файл\r\n\tбазы данных не был открыт."
							, Application.ProductName
							, MessageBoxButtons.OK
							, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1 );
					}
					else break;
				}
			}

			if( !file_opened ) return;

			// подключиться к БД:
			DBShell.Translator.DBType = DBShell.DBMS.Firebird;
			DBShell.Translator.SetConnectionParametres( "localhost", true, "", database_open_file_name, "SYSDBA", "masterkey" );
			DBShell.Translator.OpenConnection();

			// Counting before RunWorkerAsync sets the bar maximum before the first progress report
			// arrives.
			if( DBShell.Translator.DBState == ConnectionState.Open ) {
				// The rows to migrate are counted in the Firebird database just opened.
				totalRowsCount = 0;
				totalProgress.Value = 0;
				onload( this, EventArgs.Empty );
				btOpenAndBegin.Enabled = false;
				bgWorker.RunWorkerAsync();
				ControlBox = false;
			}
			else {
				// The file didn't open as a Firebird database: the program goes on with SQL Server.
				DBShell.Translator.DBType = DBShell.DBMS.SQLServer;
			}
		}

		/// <summary>
		/// CancelAsync only sets CancellationPending; Work notices it at its next check, so the
		/// current row or INSERT finishes first.
		/// </summary>
		private void btCancel_Click( object sender, EventArgs e ) {
			if( bgWorker.IsBusy ) {
				bgWorker.CancelAsync();
			}
		}
	}

	/// <summary>
	/// One source row: fbID is its Firebird ID, msID its new SQL Server identity or 0 until
	/// inserted, and data maps column names to converted values.
	/// </summary>
	public class DataTableItem {
		public int fbID = 0;
		public int msID = 0;
		public Hashtable data = new Hashtable();
	}
	/// <summary>
	/// RowsCount comes from COUNT(ID) and can differ from Items.Count, because rows are stored only
	/// when the result has an ID column.
	/// </summary>
	public class DB_table {
		public string TableName = "";
		public List<DataTableItem> Items = new List<DataTableItem>();
		public int RowsCount = 0;
	}
}

using Microsoft.Extensions.DependencyInjection;
using DorraVex.Common;
using DorraVex.Core.Configuration;
using LogicalOperation = DorraVex.Common.LogicalOperation;

namespace DorraVex.Core.DB
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using QueryJoinType = DB.JoinType;

	    #region Class: RecordsByRightOptions

		/// <summary>
		/// Опции выборки записей по условиям прав на запись.
		/// </summary>
		public class RecordsByRightOptions
		{


			#region Properties: Internal

			/// <summary>
			/// Internal flag that callers outside the assembly cannot set.
			/// </summary>
			internal bool ChangedToMasterRecordOptions {
				get;
				set;
			}
			#endregion

			#region Properties: Public

			/// <summary>
			/// Имя объектной схемы получения записей.
			/// </summary>
			public string EntitySchemaName {
				get;
				set;
			}

			/// <summary>
			/// Имя объектной схемы, для которой настроены права на запись.
			/// </summary>
			public string RightEntitySchemaName {
				get;
				set;
			}

			/// <summary>
			/// Псевдоним объектной схемы, для которой настроен источник выборки.
			/// </summary>
			public string EntitySchemaSourceAlias {
				get;
				set;
			}

			/// <summary>
			/// Колонка первичного ключа имени объектной схемы.
			/// </summary>
			public string PrimaryColumnName {
				get;
				set;
			}

			/// <summary>
			/// Операция, используемая в операции.
			/// </summary>
			public Configuration.EntitySchemaRecordRightOperation Operation {
				get;
				set;
			}

			/// <summary>
			/// Идентификатор пользователя.
			/// </summary>
			public Guid UserId {
				get;
				set;
			}

			/// <summary>
			/// Признак использования запрещающих прав.
			/// </summary>
			public bool UseDenyRecordRights {
				get;
				set;
			}

			/// <summary>
			/// Имена колонок.
			/// </summary>
			public IEnumerable<string> QueryColumnNames {
				// Names of the columns to select for the records that pass the rights check.
				get;
				set;
			}

			/// <summary>
			/// Источник данных подразделений.
			/// </summary>
			public AdminUnitRoleSources AdminUnitRoleSources {
				get;
				set;
			}

			#endregion
		}

		#endregion
	}

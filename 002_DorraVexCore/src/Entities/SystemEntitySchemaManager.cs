/*
 * Registers a fixed list of core entity schemas with an entity schema manager and builds each
 * schema object by reflection. InitializeItems makes one AddCoreSchema call per schema, passing a
 * UId, a name and, for most schemas, further schema UIds. When an item's instance is needed,
 * InitializeInstance hands it to InitializeSchema, which constructs the named type with this
 * manager as its constructor argument and then sets core resources, localizable values and primary
 * info. Under GlobalAppSettings.FeatureOptimizeManagersSynchronization, IsItemsInitialized stops
 * InitializeItems from running twice, and Clear resets it so the list is registered again. A
 * static counter logs a warning each time a second or later instance of this exact class is
 * created.
 */
using DorraVex.Core.Configuration;
using DorraVex.Core.DB;
using DorraVex.Core.Packages;
using DorraVex.Common;
using DorraVex.Security;
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;

namespace DorraVex.Core.Entities
{
	using global::Common.Logging;
	using Constants = DorraVex.Core.Configuration.Constants;

	/// <summary>
	/// Registers the system entity schemas whose classes live in the core library, so access
	/// control and metadata work before the database is synchronised. Every schema it builds is
	/// marked as a core schema and takes its captions from the "DorraVex.Core" resources.
	/// </summary>
	public class SystemEntitySchemaManager : EntitySchemaManager
	{

		/// <summary>
		/// Shared by every instance; used only by the constructor to report repeated instantiation.
		/// </summary>
		private static readonly ILog _log = LogManager.GetLogger(typeof(SystemEntitySchemaManager));
		/// <summary>
		/// Static and never decremented, so it counts every exact SysEntitySchemaManager created in
		/// the process. For example, the third construction makes it 3 and logs "3 instances".
		/// </summary>
		private static int _instanceCount;

		/// <summary>
		/// Namespace is assigned for subclasses too; only the instance counting below is limited to
		/// the exact type.
		/// </summary>
		public SystemEntitySchemaManager() {
			Namespace = "DorraVex.Core.Configuration";
			// The GetType check is evaluated first, so subclasses never increment the counter.
			// Interlocked.Increment keeps the count correct when managers are built on several
			// threads at once. The first instance moves the counter from 0 to 1 and does not log.
			if (GetType() == typeof(SystemEntitySchemaManager) &&
				Interlocked.Increment(ref _instanceCount) > 1) {
				// The stack trace is captured only on the warning path, so a single instance pays
				// no cost for it. It shows which caller created the extra manager.
				var stackTrace = Environment.StackTrace;
				_log.WarnFormat("{0} instances of SystemEntitySchemaManager "+
					"has been instantiated; current stack trace: \r\n{1}", _instanceCount, stackTrace);
			}
		}

		#region Methods: Protected

		/// <summary>
		/// Инициализирует экземпляр схемы.
		/// </summary>
		/// <param name="item">Элемент диспетчера схем, описывающий схему.</param>
		/// <returns>Схема сущности.</returns>
		protected override EntitySchema InitializeInstance(ISchemaManagerItem<EntitySchema> item) {
			// The built schema is stored on the item before it is returned, so the item and the
			// caller refer to the same object. With this class's InitializeSchema, the result is
			// either an EntitySchema or an exception that propagates. The `as` cast only yields
			// null if an override returns some other instance type.
			item.Instance = InitializeSchema(item, item.Assembly) as EntitySchema;
			return item.Instance;
		}

		/// <summary>
		/// Returns true on both paths, so callers never see a failed initialization from this
		/// method.
		/// </summary>
		protected override bool InitializeItems() {
			// Only with the feature flag on does a previous run skip re-registration. With the
			// flag off, every call repeats all the AddCoreSchema calls below. Clear sets
			// IsItemsInitialized back to false under the same flag, which re-enables this path.
			if (GlobalAppSettings.FeatureOptimizeManagersSynchronization && IsItemsInitialized) {
				return true;
			}
			// Guid parsing ignores letter case and accepts the value with or without braces. For
			// example, "{1BAB9DCF-...}" here and "1bab9dcf-..." or "1BAB9DCF-..." further down are
			// the same value.
			AddCoreSchema(new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), "SysBaseEntity",
				EntitySchema.BaseSchemaUId);
			AddCoreSchema(new Guid("{DD293514-679A-43a5-B682-34F087AF1178}"), "SysBaseLookup",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"));
			AddCoreSchema(new Guid("{AA3CC352-3095-43C9-ACE8-6301F50A0A80}"), "SysLookup",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"));

			//Создание схем SysAccount и SysAdminUnit, обеспечивающих корректность работы механизма прав до
			//синхронизации сведений о пользовательских прав с базой данных. Бизнес-классы данных схем находятся
			//в ядре. Бизнес-класс ядра SysAdminUnit является необходимым для инициализации схемы пакета Policy,
			//поставляемого с платформой. Сущность SysAccount является родительской для SysAdminUnit.
			AddCoreSchema(new Guid("{25D7C1AB-1DE0-4501-B402-02E0E5A72D6E}"), "Account",
				new Guid("{DD293514-679A-43a5-B682-34F087AF1178}"));
			// Contact passes the UId that was just registered for Account as one of its extra
			// UIds.
			AddCoreSchema(new Guid("{16BE3651-8FE2-4159-8DD0-A803D4683DD3}"), "Contact",
				new Guid("{DD293514-679A-43a5-B682-34F087AF1178}"), new Guid("{25D7C1AB-1DE0-4501-B402-02E0E5A72D6E}"));
			AddCoreSchema(new Guid("{FFC193E1-04BC-472B-BDC0-3333D1DF84E4}"), "SysCulture",
				new Guid("{DD293514-679A-43a5-B682-34F087AF1178}"));
			AddCoreSchema(new Guid("{2F96CB61-7E14-41E5-980A-BCB856EDAB51}"), "SysLanguage",
				new Guid("{2681062B-DF59-4E52-89ED-F9B7DC909AB2}"));
			// This call mixes Constants members with literal Guids. It also passes
			// Constants.SysAdminUnitSchemaUId both as its own UId and among its extra UIds.
			AddCoreSchema(Constants.SysAdminUnitSchemaUId, Constants.SysAdminUnitSchemaName, Constants.SysBaseLookupSchemaUId,
				new Guid("{16BE3651-8FE2-4159-8DD0-A803D4683DD3}"), Constants.SysAdminUnitSchemaUId,
				new Guid("{FFC193E1-04BC-472B-BDC0-3333D1DF84E4}"), new Guid("{2F96CB61-7E14-41E5-980A-BCB856EDAB51}"));

			//Схема сущности SysAdminUnitGrantedRight сохранена для обратной совместимости
			AddCoreSchema(new Guid("{7273D66E-49EA-43E9-92EA-20F3D542407C}"), "SysAdminUnitGrantedRight",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C}"));
			AddCoreSchema(new Guid("{86EF57FE-A218-4b7b-A86A-116A8826C9B0}"), "SysUserInfo",
				new Guid("{84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C}"));
			AddCoreSchema(new Guid("{4B27F502-C296-47CF-AF5D-3197D54E0D2A}"), "SysUserInRole",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C}"));
			// This is the first UId in the list written without braces; it parses to the same kind
			// of Guid as the braced ones.
			AddCoreSchema(new Guid("D9BF8007-9380-4EF1-AC05-A27B9B44FC63"), "SysFuncRoleInOrgRole",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C}"));
			AddCoreSchema(new Guid("{5A5B2295-3243-4658-AD19-9B9497605B4B}"), "SysEntitySchemaColumnRight",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C}"));
			AddCoreSchema(new Guid("{0257EB96-DE04-438b-8AA2-7C1E3E4C7008}"), "SysEntitySchemaRecordDefRight",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C}"));
			// Like the SysAdminUnit call, this call and the next two take all of their UIds and
			// names from Constants rather than literals.
			AddCoreSchema(Constants.SysBaseSchemaOperationRightSchemaUId,
				Constants.SysBaseSchemaOperationRightSchemaName, Constants.SysBaseEntitySchemaUId, Constants.SysAdminUnitSchemaUId);
			AddCoreSchema(Constants.SysEntitySchemaOperationRightSchemaUId,
				Constants.SysEntitySchemaOperationRightSchemaName, Constants.SysBaseSchemaOperationRightSchemaUId);
			AddCoreSchema(Constants.SysExtServiceOperationRightSchemaUId,
				Constants.SysExtServiceOperationRightSchemaName, Constants.SysBaseEntitySchemaUId, Constants.SysAdminUnitSchemaUId);
			AddCoreSchema(new Guid("{D1CE48DA-3209-4661-B1D0-59361C1C6179}"), "SysEntitySchemaReference",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{6C7394DB-06FF-4050-91EF-8278E21DCE15}"));
			AddCoreSchema(new Guid("{55728900-40F3-4d1b-B2E9-BD4728B5FAB6}"), "SysCodeLookup",
				new Guid("{DD293514-679A-43a5-B682-34F087AF1178}"));
			// SysHierarchicalLookup passes its own UId among the extra UIds, the same pattern as
			// the SysAdminUnit call.
			AddCoreSchema(new Guid("{3554AEAC-8CFE-4bd3-B349-019B58126D48}"), "SysHierarchicalLookup",
				new Guid("{DD293514-679A-43a5-B682-34F087AF1178}"), new Guid("{3554AEAC-8CFE-4bd3-B349-019B58126D48}"));
			AddCoreSchema(new Guid("{5eb3ec0a-6c9b-493c-8b35-8c82d0fbe93c}"), "SysSettingsRights",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"));
			// Registration order here does not follow the references. This call refers to
			// 81996156-..., which is registered as SysSettingsFolder only further down.
			AddCoreSchema(new Guid("{27AEADD6-D508-4572-8061-5B55B667C902}"), "SysSettings",
				new Guid("{55728900-40F3-4d1b-B2E9-BD4728B5FAB6}"), new Guid("{81996156-45E6-40DE-931E-6DDC6F75CD7E}"));
			AddCoreSchema(new Guid("{951B2BBB-0BA3-4049-9A29-B5D4C0B6D50F}"), "SysSettingsValue",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{27AEADD6-D508-4572-8061-5B55B667C902}"),
				new Guid("{84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C}"));
			AddCoreSchema(new Guid("{CB9C80D1-1CD0-4F7A-989C-7E299D57244D}"), "SysSettingsReferenceSchema",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{27AEADD6-D508-4572-8061-5B55B667C902}"),
				new Guid("{6C7394DB-06FF-4050-91EF-8278E21DCE15}"));
			// SysSettingsFolder refers to d602bf96-..., which is registered later as
			// SysBaseFolder.
			AddCoreSchema(new Guid("{81996156-45E6-40DE-931E-6DDC6F75CD7E}"), "SysSettingsFolder",
				new Guid("{d602bf96-d029-4b07-9755-63c8f5cb5ed5}"));
			AddCoreSchema(new Guid("{A01A7B12-D451-4492-A655-82C13EBA6826}"), "SysSettingsGrantor",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{27AEADD6-D508-4572-8061-5B55B667C902}"),
				new Guid("{84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C}"));
			// Technical schemas for primitives to be used for messaging
			AddCoreSchema(new Guid("{22703FC3-94E5-4bea-A7E2-6EFAA337FEBD}"), "SysEmpty");
			AddCoreSchema(new Guid("{7B4EAEAA-79E5-48CE-8B63-912330ACC3DA}"), "SysOneRecord");
			// This call refers to A3421CCC-..., which is registered later as
			// SysAdminOperationFolder.
			AddCoreSchema(new Guid("{C8FD2FD0-1F44-48C7-84E4-045250B9A638}"), "SysAdminOperation",
				new Guid("{55728900-40F3-4d1b-B2E9-BD4728B5FAB6}"), new Guid("{A3421CCC-16AB-4EF5-A941-A868BBA1AEFD}"));
			AddCoreSchema(new Guid("{F990AC27-1B3C-4090-BEA2-694E259C8C2C}"), "SysEntitySchemaRecRightSource",
				new Guid("{55728900-40F3-4d1b-B2E9-BD4728B5FAB6}"));
			AddCoreSchema(new Guid("{3987BDC6-38BB-4B41-BCF7-90BB3995117A}"), "SysAdminOperationGrantee",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{C8FD2FD0-1F44-48C7-84E4-045250B9A638}"),
				new Guid("{84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C}"));
			AddCoreSchema(new Guid("{BBA64AD2-FF65-46F4-911D-4068AA0AF48A}"), "SysLicPackage",
				new Guid("{DD293514-679A-43a5-B682-34F087AF1178}"));
			AddCoreSchema(new Guid("{304B4026-1343-4F34-B937-F65DA9E50BFC}"), "SysLic",
				new Guid("{DD293514-679A-43a5-B682-34F087AF1178}"), new Guid("{BBA64AD2-FF65-46F4-911D-4068AA0AF48A}"),
				new Guid("{84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C}"));
			AddCoreSchema(new Guid("{75AC6CA6-1EE2-434F-BE99-524B8DABC99F}"), "SysLicUser",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{BBA64AD2-FF65-46F4-911D-4068AA0AF48A}"),
				new Guid("{84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C}"));
			AddCoreSchema(new Guid("{A3251D81-1788-4245-88F1-23AE03E4057B}"), "SysProfileData",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C}"),
				new Guid("{FFC193E1-04BC-472B-BDC0-3333D1DF84E4}"));
			// SysSchema's UId 6C7394DB-... is the one that many later calls in this list pass as
			// an extra UId.
			AddCoreSchema(new Guid("{6C7394DB-06FF-4050-91EF-8278E21DCE15}"), "SysSchema",
				new Guid("{BF346BE1-475D-4330-84FD-BEA156AC7783}"), new Guid("{8CEF2FD7-D9FB-4713-A17C-BBEC156CA6D2}"));
			AddCoreSchema(new Guid("{477e2c73-d48b-4a5d-9a46-d1ee851f1bde}"), "SysSchemaProperty",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{6C7394DB-06FF-4050-91EF-8278E21DCE15}"));
			AddCoreSchema(new Guid("{E527F0BA-2048-4f2d-A99D-C50D87B280C9}"), "SysSchemaSource",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{6C7394DB-06FF-4050-91EF-8278E21DCE15}"));
			AddCoreSchema(new Guid("{4fe60977-c711-48b2-8499-1cebbecf7868}"), "VwSysSchemaInWorkspace",
				new Guid("{1bab9dcf-17d5-49f8-9536-8e0064f1dce0}"));
			// The extra UId is 4fe60977-..., which was registered on the call just above as
			// VwSysSchemaInWorkspace.
			AddCoreSchema(new Guid("{2e155463-3ff1-4ccf-8584-4ec8d7233111}"), "VwSysEntitySchemaInWorkspace",
				new Guid("{4fe60977-c711-48b2-8499-1cebbecf7868}"));
			AddCoreSchema(new Guid("{c27393c6-3bb9-47aa-a492-30d76109031f}"), "SysProcessDisabled",
				new Guid("{11ab4bcb-9b23-4b6d-9c86-520fae925d75}"), new Guid("{6C7394DB-06FF-4050-91EF-8278E21DCE15}"));
			AddCoreSchema(new Guid("{5fd810dc-7c01-4a05-9846-5e852e2b9e1a}"), "SysSchemaFavorite",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"));
			AddCoreSchema(new Guid("{c21771d2-01fa-4646-96b0-e4b69e582b44}"), "SysCodeImageLookup",
				new Guid("{55728900-40F3-4d1b-B2E9-BD4728B5FAB6}"));
			// SysBaseFolder passes SysHierarchicalLookup's UId, 3554AEAC-..., which was registered
			// earlier.
			AddCoreSchema(new Guid("{d602bf96-d029-4b07-9755-63c8f5cb5ed5}"), "SysBaseFolder",
				new Guid("{3554AEAC-8CFE-4bd3-B349-019B58126D48}"));
			// The first extra UId is SysBaseFolder's UId written in upper case. It equals the
			// lower-case value two calls above.
			AddCoreSchema(new Guid("{A3421CCC-16AB-4EF5-A941-A868BBA1AEFD}"), "SysAdminOperationFolder",
				new Guid("{D602BF96-D029-4B07-9755-63C8F5CB5ED5}"), new Guid("{3554AEAC-8CFE-4bd3-B349-019B58126D48}"));
			AddCoreSchema(new Guid("{43e6cdb7-e6fd-4218-bd45-278a1ce03339}"), "SysUserSession",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C}"));
			AddCoreSchema(new Guid("{dc1e2217-9af0-4216-935b-ace805adc929}"), "SysProcessStatus",
				new Guid("{DD293514-679A-43a5-B682-34F087AF1178}"));
			// This call passes five extra UIds. None of them appears as a registered UId in this
			// list.
			AddCoreSchema(new Guid("{35db7a28-0df7-4ec9-9019-02ab1b2d9954}"), "SysProcessData",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{bdaec6dd-fa17-4438-96af-474e692b7774}"),
				new Guid("{58f8e150-be6a-4fd1-97d5-57b7ae27b4b9}"), new Guid("{1f72ebb7-3d38-4c1b-8c06-988c1343d9c7}"),
				new Guid("{67aea5ed-2170-41fd-8328-ffc91f8b6d07}"));
			AddCoreSchema(new Guid("{ac2d8e0f-a926-4f76-a1fa-604d5eaaa1d2}"), "SysProcessLog",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{7be578a4-bc9a-4e7e-9d00-087de2a606bd}"),
				new Guid("{e35e831f-8146-4d34-94ea-32dce69db91b}"), new Guid("{1f85a957-c2b6-4aa1-afff-575ad9bd443e}"),
				new Guid("{be00ec0f-14af-4063-ab36-ac4953e639a9}"), new Guid("{f4364fd0-8a42-425f-9771-9be6c83d8394}"));
			AddCoreSchema(new Guid("{a195aa99-8c5b-47e0-a9a6-9bac0ddd5bd0}"), "SysProcessElementData",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{939fbb3e-2b0d-45d8-b980-a4e75813d6c8}"),
				new Guid("{c4495418-3856-4b45-9bff-193c21560c41}"));
			AddCoreSchema(new Guid("{ff6c1cb5-16bf-4f8c-adc8-64c0b7762151}"), "SysProcessElementLog",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{f7d0bbeb-f7cf-4e9b-b1e8-b3e1e85b02f4}"),
				new Guid("{20ef8f7f-d262-41db-94ae-e4151f20f3e3}"), new Guid("{c9bb53e6-4500-4979-ab28-3832d348081e}"));
			AddCoreSchema(new Guid("{0b8d365b-7348-4ef1-97d7-c5dbd6c86141}"), "SysProcessIntermediateEvent",
				new Guid("{1bab9dcf-17d5-49f8-9536-8e0064f1dce0}"), new Guid("{6f903fc3-cfd6-46a3-8e62-8aff4e508b90}"));
			AddCoreSchema(new Guid("{6522ab5b-d5b7-4f10-9f18-6ad2af4bd0aa}"), "SysEntityCommonPrcEl",
				new Guid("{1bab9dcf-17d5-49f8-9536-8e0064f1dce0}"), new Guid("{cb22eea3-9ed4-43a6-abb3-f1412bc66db4}"));
			AddCoreSchema(new Guid("{ad89be25-db7b-4d61-a4d4-672d29a9be7b}"), "SysEntityChangeType",
				new Guid("{55728900-40F3-4d1b-B2E9-BD4728B5FAB6}"));
			AddCoreSchema(new Guid("{242f3dc6-e518-471f-a378-bdcc0dd39f05}"), "SysEntityPrcStartEvent",
				new Guid("{1bab9dcf-17d5-49f8-9536-8e0064f1dce0}"));
			AddCoreSchema(new Guid("{b66ce7af-f391-4504-a6e5-552ba42f2016}"), "SysCronTriggerState",
				new Guid("{28699730-9cf0-4702-87a9-c64d612e4b14}"));
			AddCoreSchema(new Guid("{330bb874-aa5d-4449-887d-fe649f89f9e5}"), "SysPrcElementTraceLog",
				new Guid("{1bab9dcf-17d5-49f8-9536-8e0064f1dce0}"), new Guid("{ff6c1cb5-16bf-4f8c-adc8-64c0b7762151}"));
			AddCoreSchema(new Guid("{40bba32d-291c-41a1-8445-64f60f26b2d4}"), "SysSubProcessInProcess",
				new Guid("{1bab9dcf-17d5-49f8-9536-8e0064f1dce0}"));
			AddCoreSchema(new Guid("{1aa43bbf-3a27-4c04-a7a3-ec66532e5e77}"), "SysStartTimerInProcess",
				new Guid("{1bab9dcf-17d5-49f8-9536-8e0064f1dce0}"));

			AddCoreSchema(new Guid("{be731fb7-87ab-479b-a188-37175a60b813}"), "SysPrcSchemaElement",
				new Guid("{1bab9dcf-17d5-49f8-9536-8e0064f1dce0}"));
			AddCoreSchema(new Guid("{e9e75b38-e75f-47a8-bf37-adc220014fb6}"), "SysStartTimerType",
				new Guid("{28699730-9cf0-4702-87a9-c64d612e4b14}"));
			AddCoreSchema(new Guid("{1395aebf-e742-4467-9ce6-bbf0b6a8951b}"), "SysProcessElementToDo",
				new Guid("{1bab9dcf-17d5-49f8-9536-8e0064f1dce0}"));
			// This view passes ff6c1cb5-..., the UId registered earlier for SysProcessElementLog.
			AddCoreSchema(new Guid("{737dfdef-c0bb-47d2-90dc-90324cb16a27}"), "VwSysProcessElementLog",
				new Guid("{ff6c1cb5-16bf-4f8c-adc8-64c0b7762151}"));
			AddCoreSchema(new Guid("{8e4d4f27-4123-42f1-9afc-d19701ce153a}"), "SysPrcElMILog",
				new Guid("{1bab9dcf-17d5-49f8-9536-8e0064f1dce0}"));
			AddCoreSchema(new Guid("{fc2b2d79-b1bb-4c83-9fbb-ff9650b42e4a}"), "SysPrcElMIHistoryLog",
				new Guid("{1bab9dcf-17d5-49f8-9536-8e0064f1dce0}"));

			AddCoreSchema(new Guid("{3F07DEE2-B2D5-4A28-9A59-1EF7D6FA85AB}"), "SysSSPEntitySchemaAccessList",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"));
			AddCoreSchema(new Guid("{85ED8ED0-F906-49DB-ABAC-2310DD47DA67}"), "SysSSPCustomerSchema",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"));
			AddCoreSchema(new Guid("{7f9653ec-2e91-4aaa-a065-7b1d46edd292}"), "SysWorkspace",
				new Guid("{11ab4bcb-9b23-4b6d-9c86-520fae925d75}"));
			// SysPackage refers to 7b8d899e-..., which is registered on the next call as
			// SysRepository.
			AddCoreSchema(new Guid("{CA400A85-EC48-4B42-8E50-271929D27871}"), "SysPackage",
				new Guid("{1bab9dcf-17d5-49f8-9536-8e0064f1dce0}"), new Guid("{7f9653ec-2e91-4aaa-a065-7b1d46edd292}"),
				new Guid("{7b8d899e-40bf-4430-9665-908f653acf41}"));
			AddCoreSchema(new Guid("{7b8d899e-40bf-4430-9665-908f653acf41}"), "SysRepository",
				new Guid("{1bab9dcf-17d5-49f8-9536-8e0064f1dce0}"));
			AddCoreSchema(new Guid("{FDC5E370-B9BF-4A5B-9BEF-68A57F56B711}"), "SysRepositoryUser",
				new Guid("{1bab9dcf-17d5-49f8-9536-8e0064f1dce0}"), new Guid("{7B8D899E-40BF-4430-9665-908F653ACF41}"),
				new Guid("{84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C}"));
			AddCoreSchema(new Guid("{16e4e4cb-df27-4968-b6aa-53fb05a4930e}"), "SysPackageDependency",
				new Guid("{1bab9dcf-17d5-49f8-9536-8e0064f1dce0}"), new Guid("{CA400A85-EC48-4B42-8E50-271929D27871}"));
			AddCoreSchema(new Guid("{909DA302-DE10-490E-8715-5B0F973F043D}"), "SysSyncMetaData",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"));
			AddCoreSchema(new Guid("{73648c2b-1ef9-4e28-b2db-a4d5b6a5d69a}"), "VwSysPackageDependencies",
				new Guid("{DD293514-679A-43a5-B682-34F087AF1178}"), new Guid("{CA400A85-EC48-4B42-8E50-271929D27871}"));
			// The own UId is written without braces, while SysPackageSchemaDataColumn and
			// SysPackageDataLcz pass it with braces. All three parse to the same Guid.
			AddCoreSchema(new Guid("4cec7385-4a1c-47df-89f4-97cde394e167"), "SysPackageSchemaData",
				new Guid("{BF346BE1-475D-4330-84FD-BEA156AC7783}"), new Guid("{6C7394DB-06FF-4050-91EF-8278E21DCE15}"),
				new Guid("{CA400A85-EC48-4B42-8E50-271929D27871}"));
			AddCoreSchema(new Guid("{f40856c3-7dc4-4976-b674-e7f186b14b00}"), "SysPackageSchemaDataColumn",
				new Guid("{1bab9dcf-17d5-49f8-9536-8e0064f1dce0}"), new Guid("{4cec7385-4a1c-47df-89f4-97cde394e167}"));
			AddCoreSchema(new Guid("5844a220-f33e-4758-bbce-0c66444ca76d"), "SysPackageDataLcz",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{4cec7385-4a1c-47df-89f4-97cde394e167}"),
				new Guid("{ffc193e1-04bc-472b-bdc0-3333d1df84e4}"));
			AddCoreSchema(new Guid("{a594c3c0-91bd-400f-a209-6d38cf0d7548}"), "VwSysSchemaInPackage",
				new Guid("{1bab9dcf-17d5-49f8-9536-8e0064f1dce0}"));
			AddCoreSchema(new Guid("{3b22f861-0501-4221-b705-3daedc216df1}"), "VwSysSqlScriptInPackage",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"));
			AddCoreSchema(new Guid("58E1EA45-0642-4E35-B0CC-5C00627529D7"), "VwSysSchemaDataInPackage",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"));
			AddCoreSchema(new Guid("{48f06023-1771-45a8-9963-ba4cbb5fb5c4}"), "SysProcessUserTask",
				new Guid("{1bab9dcf-17d5-49f8-9536-8e0064f1dce0}"), new Guid("{6C7394DB-06FF-4050-91EF-8278E21DCE15}"));
			AddCoreSchema(new Guid("{A44C4103-0BEE-438A-BFB4-04C1D7228E83}"), "SysBasePackageDescriptor",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{CA400A85-EC48-4B42-8E50-271929D27871}"));
			AddCoreSchema(new Guid("{5ace0879-2978-4c92-9589-3feccd2ec9f8}"), "SysPackageReferenceAssembly",
				new Guid("{BF346BE1-475D-4330-84FD-BEA156AC7783}"));
			AddCoreSchema(new Guid("{d06ec721-ade7-4d80-b187-059f61168f9d}"), "SysPackageSqlScript",
				new Guid("{BF346BE1-475D-4330-84FD-BEA156AC7783}"));
			AddCoreSchema(new Guid("{59b473c1-b952-4f6c-b6e3-285cedf4f31c}"), "SysSqlScriptDependency",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{d06ec721-ade7-4d80-b187-059f61168f9d}"));
			AddCoreSchema(new Guid("{BF346BE1-475D-4330-84FD-BEA156AC7783}"), "SysBasePackageElement",
				new Guid("{A44C4103-0BEE-438A-BFB4-04C1D7228E83}"));
			AddCoreSchema(new Guid("{54BE68F8-96C2-4418-B83B-286C226C0AC4}"), "SysAdminUnitInRole",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"));
			AddCoreSchema(new Guid("{f1216816-1e84-4057-8803-1710de78c14c}"), "VwSSPSysAdminUnit",
				new Guid("{DD293514-679A-43a5-B682-34F087AF1178}"));
			AddCoreSchema(new Guid("{a7982d2c-1ee2-43ce-a6e1-43d6c67c5a51}"), "VwSysSSPEntitySchemaAccessList",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"));
			AddCoreSchema(new Guid("{93986bfe-2dbd-46bc-9bf9-d03dfefbf3b8}"), "SysImage",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"));
			AddCoreSchema(new Guid("{c96e4557-0519-475b-91f1-87157612a911}"), "SysLastUserPassword",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C}"));
			AddCoreSchema(new Guid("7a8084be-bb98-48f0-b227-bae6050a1a40"), "SysOperationType",
				new Guid("{55728900-40F3-4d1b-B2E9-BD4728B5FAB6}"));
			AddCoreSchema(new Guid("{D13590DC-314E-4EDC-A2C2-7DB0E82E672E}"), "SysOperationResult",
				new Guid("{55728900-40F3-4d1b-B2E9-BD4728B5FAB6}"));
			AddCoreSchema(new Guid("{1685a98f-d6cc-4c1b-bcdc-c38145963ae6}"), "SysOperationAudit",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{7a8084be-bb98-48f0-b227-bae6050a1a40}"),
				new Guid("{D13590DC-314E-4EDC-A2C2-7DB0E82E672E}"), new Guid("{16BE3651-8FE2-4159-8DD0-A803D4683DD3}"));
			AddCoreSchema(new Guid("{ad2cf340-cf67-4694-b1ab-a07d163420a7}"), "SysOperationAuditArch",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{7a8084be-bb98-48f0-b227-bae6050a1a40}"),
				new Guid("{D13590DC-314E-4EDC-A2C2-7DB0E82E672E}"), new Guid("{16BE3651-8FE2-4159-8DD0-A803D4683DD3}"));
			AddCoreSchema(new Guid("{EDAAA2DB-E52F-47BD-8C6D-6ACB5D2D85CF}"), "SysRegistrationData",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C}"));
			AddCoreSchema(new Guid("42f9648a-f518-42e8-a680-3ace45689359"), "SysPackageHierarchy",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{CA400A85-EC48-4B42-8E50-271929D27871}"));
			AddCoreSchema(new Guid("44bfe0c6-8ca0-4bf6-a328-f6bcd2245fe9"), "SysClientUnitSchemaSource",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{6C7394DB-06FF-4050-91EF-8278E21DCE15}"));
			// This UId comes from SysPersistentStoreSchema rather than a literal. The next call
			// passes the same member as its extra UId.
			AddCoreSchema(SysPersistentStoreSchema.SysPersistentStoreSchemaUId, "SysPersistentStore",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"));
			AddCoreSchema(SysPrcPersistentStoreSchema.SysPrcPersistentStoreSchemaUId, "SysPrcPersistentStore", SysPersistentStoreSchema.SysPersistentStoreSchemaUId);
			// This call and the next three pass only a UId taken from a schema class and a name,
			// with no further UIds.
			AddCoreSchema(SysPrcCollectionStoreSchema.SysPrcCollectionStoreSchemaUId, "SysPrcCollectionStore");
			AddCoreSchema(SysPrcFlowSchemaSchema.SchemaUId, "SysPrcFlowSchema");
			AddCoreSchema(SysPrcParameterPathSchema.SchemaUId, "SysPrcParameterPath");
			AddCoreSchema(SysPrcParameterDataSchema.SchemaUId, "SysPrcParameterData");
			AddCoreSchema(new Guid("{CE4FA92E-0E75-414F-B1E6-80D5ACF3FA56}"), "DisplayDateFormat",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"));
			AddCoreSchema(new Guid("{f20585be-79d4-4608-9c61-b5b8c4b703e2}"), "SysLocalizableValue"
			, new Guid("{1bab9dcf-17d5-49f8-9536-8e0064f1dce0}"), new Guid("{CA400A85-EC48-4B42-8E50-271929D27871}"),
				new Guid("{6C7394DB-06FF-4050-91EF-8278E21DCE15}"), new Guid("{FFC193E1-04BC-472B-BDC0-3333D1DF84E4}"));
			AddCoreSchema(new Guid("{b33f0732-9f59-4542-a647-57391279d18f}"), "SysPackageResourceChecksum"
			, new Guid("{1bab9dcf-17d5-49f8-9536-8e0064f1dce0}"), new Guid("{CA400A85-EC48-4B42-8E50-271929D27871}"),
				new Guid("{6C7394DB-06FF-4050-91EF-8278E21DCE15}"), new Guid("{ffc193e1-04bc-472b-bdc0-3333d1df84e4}"));
			AddCoreSchema(new Guid("e535f9ed-74ef-4a35-9f6c-e07bacb08404"), "SysClientUnitSchemaDependency"
			, new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0"), new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"));
			AddCoreSchema(new Guid("ac07cfdd-6e32-4bc5-bd87-70cb57d5b85c"), "SysSchemaContent",
				new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0"), new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"));
			AddCoreSchema(new Guid("3A26CD68-96F8-4CA1-A2C7-6C612461F742"), "SysSchemaUserProperty",
				new Guid("1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0"), new Guid("6C7394DB-06FF-4050-91EF-8278E21DCE15"));
			// SysInstalledApp refers to 7f5115ca-..., which is registered on the next call as
			// SysInstalledAppStatus. It also refers to 93986bfe-..., which was registered earlier
			// as SysImage.
			AddCoreSchema(new Guid("{91D3EEB0-086C-4143-B671-DD2B77634D39}"), "SysInstalledApp",
				new Guid("{2681062B-DF59-4E52-89ED-F9B7DC909AB2}"), new Guid("{7f5115ca-22b4-42ee-b01d-c8846c1a6fa9}"),
				new Guid("{93986bfe-2dbd-46bc-9bf9-d03dfefbf3b8}"));
			AddCoreSchema(new Guid("{7f5115ca-22b4-42ee-b01d-c8846c1a6fa9}"), "SysInstalledAppStatus",
				new Guid("{55728900-40F3-4d1b-B2E9-BD4728B5FAB6}"));
			AddCoreSchema(new Guid("{C5DA825E-81B7-44CF-B07E-A7D73474B98C}"), "SysPackageInInstalledApp",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{CA400A85-EC48-4B42-8E50-271929D27871}"),
				new Guid("{91D3EEB0-086C-4143-B671-DD2B77634D39}"));
			AddCoreSchema(new Guid("{54E2C1B3-AFDB-4B44-B8ED-0D829FB4D8CF}"), "SysInstalledPackageData",
				new Guid("{CA400A85-EC48-4B42-8E50-271929D27871}"), new Guid("{6C7394DB-06FF-4050-91EF-8278E21DCE15}"));
			AddCoreSchema(new Guid("{892F3DF4-A8B5-4751-B518-5D3859FE95F0}"), "SysLicPackageNames",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"));
			AddCoreSchema(new Guid("{A6AF1D7B-0BBA-4146-8868-C677C0FB9212}"), "SysEntityOperation",
				new Guid("{55728900-40F3-4d1b-B2E9-BD4728B5FAB6}"));
			AddCoreSchema(new Guid("{94E2445E-1960-43CA-A869-B1BE8B0772ED}"), "SysEntityOperationGrantee",
				new Guid("{1BAB9DCF-17D5-49F8-9536-8E0064F1DCE0}"), new Guid("{A6AF1D7B-0BBA-4146-8868-C677C0FB9212}"),
				new Guid("{84F44B9A-4BC3-4CBF-A1A8-CEC02C1C029C}"));
			// The name and UId for this call and the next are both taken from constants on the
			// schema classes, alongside Constants base and admin-unit UIds.
			AddCoreSchema(TotpSecretSchema.TotpSecretSchemaUId, TotpSecretSchema.TotpSecretSchemaName, Constants.SysBaseEntitySchemaUId,
				Constants.SysAdminUnitSchemaUId);
			AddCoreSchema(TotpSetupTokenSchema.TotpSetupTokenSchemaUId, TotpSetupTokenSchema.TotpSetupTokenSchemaName, Constants.SysBaseEntitySchemaUId,
				Constants.SysAdminUnitSchemaUId);
			AddCoreSchema(new Guid("{97e71819-5bc7-45a7-b0d9-f22f154dd0e2}"), "SysAppTemplate",
				new Guid("{c21771d2-01fa-4646-96b0-e4b69e582b44}"));
			// Reached on every full pass; the early return above is the only other exit.
			return true;
		}

		#endregion

		/// <summary>
		/// The empty override replaces the base implementation, so this manager does no rights
		/// initialization of its own.
		/// </summary>
		protected override void InitializeEntitySchemaRights() {
		}

		#region Methods: Public

		/// <summary>
		/// The empty override replaces the base implementation, so no event initialization runs for
		/// this manager.
		/// </summary>
		protected override void InitializeEvents() {
		}

		/// <summary>
		/// Initializes the instance.
		/// </summary>
		/// <param name="schemaManagerItem">The instance.</param>
		/// <param name="assembly">The assembly.</param>
		public override IManagerItemInstance InitializeSchema(ISchemaManagerItem schemaManagerItem,
			Assembly assembly) {
			// TypeName must be a full type name present in the given assembly. Otherwise
			// CreateInstance returns null and the exception below is thrown.
			var typeName = schemaManagerItem.TypeName;
			// The case-sensitive lookup uses the constructor that takes this manager as its single
			// argument. A found type that is not an EntitySchema fails the cast with
			// InvalidCastException before the null check.
			EntitySchema schema = (EntitySchema)assembly.CreateInstance(typeName, false,
				BindingFlags.CreateInstance, null, new object[] { this }, CultureInfo.InvariantCulture, null);
			if (schema == null) {
				// The exception carries a localized message from the "DorraVex.Core" resources
				// together with the type name that could not be instantiated.
				throw new NullOrEmptyException(new LocalizableString("DorraVex.Core",
					"SchemaManager.Exception.SchemaInstanceIsNull"), typeName);
			}
			schema.ResourceManager = GeneralResourceStorage.GetManager("DorraVex.Core");
			schema.IsCoreSchema = true;
			// Strips the namespace so localizable values are looked up by the bare class name. For
			// example, "Ns.Sub.SomeSchema" gives index 6 and "SomeSchema". A name with no dot
			// gives -1, and Substring(0) keeps the whole name.
			int lastPointIndex = typeName.LastIndexOf('.');
			string localClassName = typeName.Substring(lastPointIndex + 1);
			schema.InitializeLocalizableValues("DorraVex.Core", localClassName);
			schema.InitializePrimaryInfo();
			// The schema is linked back to its manager item only after its resources, localizable
			// values and primary info are set.
			schema.ManagerItem = schemaManagerItem;
			return schema;
		}

		/// <summary>
		/// Initializes the instance of entity schema instead of the core schema that throws an exception.
		/// </summary>
		/// <param name="schemaManagerItem">The instance.</param>
		/// <param name="assembly">The assembly.</param>
		public override IManagerItemInstance InitializeSafeSchema(ISchemaManagerItem schemaManagerItem,
			Assembly assembly) {
			// Follows the same steps as InitializeSchema. The only difference is that a type
			// missing from the assembly yields null here instead of an exception.
			var typeName = schemaManagerItem.TypeName;
			var schema = (EntitySchema)assembly.CreateInstance(typeName, false,
				BindingFlags.CreateInstance, null, new object[] {this}, CultureInfo.InvariantCulture, null);
			if (schema == null) {
				// Callers must handle a null result.
				return null;
			}
			schema.ResourceManager = GeneralResourceStorage.GetManager("DorraVex.Core");
			schema.IsCoreSchema = true;
			int lastPointIndex = typeName.LastIndexOf('.');
			string localClassName = typeName.Substring(lastPointIndex + 1);
			schema.InitializeLocalizableValues("DorraVex.Core", localClassName);
			schema.InitializePrimaryInfo();
			schema.ManagerItem = schemaManagerItem;
			return schema;
		}

		#endregion

		/// <summary>
		/// base.Clear runs first. The flag reset afterwards means the next InitializeItems call
		/// registers every core schema again instead of returning early.
		/// </summary>
		public override void Clear() {
			base.Clear();
			if (GlobalAppSettings.FeatureOptimizeManagersSynchronization) {
				// After the schemas have been cleaned, the original core schemas must be restored again
				IsItemsInitialized = false;
			}
		}
	}
}

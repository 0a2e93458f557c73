/*
 * Scans the IL of every method and constructor in two assemblies for string pairs that name a
 * resource manager and a key, then checks that each found key has a text. The scan decodes opcodes
 * with a table built from OpCodes and steps over operands by their size. It drops pairs that a
 * string.Concat call shortly after turns into keys built at run time. Two more tests check an
 * exception message and the prefixes of a new design schema's name and caption.
 */
namespace DorraVex.Tests.Common
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using System.Reflection.Emit;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// The resource texts that DorraVex.Core and DorraVex.Common ship (Resources/DorraVex.Core.en-US.resx and
	/// Resources/DorraVex.Common.en-US.resx, copied to the host's output).
	/// </summary>
	[Collection("AppConnection")]
	public class CoreResourceTests
	{

		/// <summary>
		/// The table is keyed by OpCode.Value. Two-byte opcodes have Values from 0xFE00 up, which
		/// fit a short only as negative numbers, and this matches the short built from the IL
		/// bytes.
		/// </summary>
		private static readonly Dictionary<short, OpCode> _opCodes = typeof(OpCodes)
			.GetFields(BindingFlags.Public | BindingFlags.Static)
			.Select(field => (OpCode)field.GetValue(null))
			.ToDictionary(opCode => opCode.Value);

		private readonly UserConnection _userConnection;

		public CoreResourceTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
		}

		/// <summary>
		/// Returns the length in bytes of the operand that follows the opcode at position. A switch
		/// operand holds a 4-byte count and then 4 bytes per target, so a count of 3 gives 4 + 12 =
		/// 16. Every operand type not listed here, such as tokens, InlineI and ShortInlineR, takes
		/// 4 bytes.
		/// </summary>
		private static int GetOperandSize(OpCode opCode, byte[] il, int position) {
			switch (opCode.OperandType) {
				case OperandType.InlineNone:
					return 0;
				case OperandType.ShortInlineBrTarget:
				case OperandType.ShortInlineI:
				case OperandType.ShortInlineVar:
					return 1;
				case OperandType.InlineVar:
					return 2;
				case OperandType.InlineI8:
				case OperandType.InlineR:
					return 8;
				case OperandType.InlineSwitch:
					return 4 + 4 * BitConverter.ToInt32(il, position);
				default:
					return 4;
			}
		}

		/// <summary>
		/// Resolves the call token in the generic context of the method and its declaring type. A
		/// token that cannot be resolved there counts as not being Concat.
		/// </summary>
		private static bool IsStringConcat(MethodBase method, int token) {
			try {
				MethodBase called = method.Module.ResolveMethod(token,
					method.DeclaringType.IsGenericType ? method.DeclaringType.GetGenericArguments() : null,
					method.IsGenericMethod ? method.GetGenericArguments() : null);
				return called.DeclaringType == typeof(string) && called.Name == nameof(string.Concat);
			} catch (ArgumentException) {
				return false;
			}
		}

		/// <summary>
		/// Pairs (manager, key) that the code names: a string "DorraVex.Core" or "DorraVex.Common" loaded right
		/// before another string, as <c>new LocalizableString("DorraVex.Core", "Key")</c> and constants compile.
		/// A string joined at run time with other parts (a key built from names) is left out.
		/// </summary>
		private static List<(string Manager, string Key)> FindNamedKeys(Assembly assembly) {
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance |
				BindingFlags.Static | BindingFlags.DeclaredOnly;
			var keys = new List<(string Manager, string Key)>();
			foreach (Type type in assembly.GetTypes()) {
				foreach (MethodBase method in type.GetMethods(flags).Concat<MethodBase>(type.GetConstructors(flags))) {
					// A method without a body, such as an abstract one, gives null here and is
					// scanned as empty IL.
					byte[] il = method.GetMethodBody()?.GetILAsByteArray() ?? Array.Empty<byte>();
					var found = new List<(string Manager, string Key, int Index)>();
					string previous = null;
					for (int position = 0, index = 0; position < il.Length; index++) {
						// A 0xFE byte starts a two-byte opcode. It is combined with the next byte
						// into the same short form that the table uses.
						short code = il[position] == 0xFE ? (short)(0xFE00 | il[position + 1]) : il[position];
						position += il[position] == 0xFE ? 2 : 1;
						OpCode opCode = _opCodes[code];
						// An ldstr operand is a 4-byte string token, resolved here to the string
						// it loads. Any other opcode yields null, which also breaks a pending
						// pair.
						string current = opCode == OpCodes.Ldstr
							? method.Module.ResolveString(BitConverter.ToInt32(il, position))
							: null;
						// A pair is the manager-name string directly followed by another string.
						// Here, index is the instruction number, not the byte offset.
						if (current != null && (previous == "DorraVex.Core" || previous == "DorraVex.Common")) {
							found.Add((previous, current, index));
						}
						if (opCode == OpCodes.Call && IsStringConcat(method, BitConverter.ToInt32(il, position))) {
							// Drops the pairs found within four instructions before this Concat
							// call. For example, with the manager at instruction 10, a key prefix
							// at 11 and Concat at 13, the limit is 13 - 4 = 9, so the pair
							// recorded at 11 is removed.
							found.RemoveAll(key => key.Index >= index - 4);
						}
						previous = current;
						// The operand is skipped last, so position lands on the next opcode.
						position += GetOperandSize(opCode, il, position);
					}
					keys.AddRange(found.Select(key => (key.Manager, key.Key)));
				}
			}
			return keys;
		}

		[Fact]
		public void ResourceKeysNamedByCode_HaveTexts() {
			var keys = FindNamedKeys(typeof(AppConnection).Assembly)
				.Concat(FindNamedKeys(typeof(LocalizableString).Assembly))
				.Distinct().ToList();
			// More than 300 distinct keys must be found, so a scan that finds few keys fails. The
			// count itself is the failure message.
			Assert.True(keys.Count > 300, keys.Count.ToString());
			// A key counts as missing when its text is null or empty.
			var missing = keys.Where(key => string.IsNullOrEmpty(new LocalizableString(key.Manager, key.Key).Value));
			Assert.Empty(missing);
		}

		[Fact]
		public void CheckIsActionRequiredPropertyNull_ExceptionCarriesItsText() {
			var exception = Assert.Throws<InvalidObjectStateException>(
				() => DBMetaAction.CheckIsActionRequiredPropertyNull(null, "Query"));
			Assert.Equal("The required property \"Query\" of the action is not set.", exception.Message);
		}

		[Fact]
		public void CreateDesignSchema_NamesSchemaAndCaptionWithPrefixes() {
			EntitySchemaManager manager = _userConnection.EntitySchemaManager;
			var item = manager.CreateDesignSchema(_userConnection, Guid.Empty, Guid.Empty, false);
			// The name must be the manager's ItemName followed by digits, and the caption must be
			// "Object " followed by digits.
			Assert.Matches("^" + manager.ItemName + "[0-9]+$", item.Name);
			Assert.Matches("^Object [0-9]+$", item.Instance.Caption.Value);
		}

	}
}

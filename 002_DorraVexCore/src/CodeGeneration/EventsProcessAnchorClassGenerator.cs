using System.Collections.ObjectModel;
using System.IO;
using System.Text;

namespace DorraVex.Core.CodeGeneration
{
	/// <summary>
	/// Генератор C# кода для класса-заглушки (якоря), обеспечивающей корректную компиляцию переходов сборки событийных процессов без привязки к коду.
	/// </summary>
	internal class EventsProcessAnchorClassGenerator : CodeGenerator
	{
		#region Class: IdentToken

		/// <summary>
		/// Opening token that wraps the generated class; it is closeable and raises the context
		/// level, so the class and constructor written after it nest inside it and are closed by
		/// context.Close().
		/// </summary>
		private class IdentToken : GeneratorToken
		{
			#region Properties: Public
			public override GeneratorTokenType TokenType {
				get {
					return GeneratorTokenType.Namespace;
				}
			}

			public override bool Closeable {
				get {
					return true;
				}
			}

			public override bool ChangeContextLevel {
				get {
					return true;
				}
			}

			public override bool HasInternalIdent {
				get {
					return false;
				}
			}

			public override bool HasExternalIdent {
				get {
					return false;
				}
			}
			#endregion
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Сгенерировать код C# класса, обеспечивающий корректную компиляцию переходов сборки событийных процессов без привязки к коду.
		/// </summary>
		/// <param name="className">Имя класса, для которого генерируется код.</param>
		/// <param name="baseClassName">Тип родительского класса.</param>
		/// <returns>Возвращает сгенерированный код C#.</returns>
		public string GenerateClass(string className, string baseClassName) {
			var builder = new StringBuilder();
			var context = new GeneratorContext(new StringWriter(builder));
			// The opening token must be written first so that the class region, declaration and
			// constructor land one level inside it.
			context.WriteToken(new IdentToken());
			WriteClassRegion(context, className, GeneratorTokenVisibility.Public);
			// The class is declared without generics or constraints and with the
			// excluded-documentation section, so only its name and base class vary.
			WriteClassName(context, className, baseClassName, false, false, string.Empty, string.Empty,
				GeneratorTokenVisibility.Public, GetExcludeDocumentationSection());
			// Only the constructor taking a UserConnection is emitted and it passes the argument
			// to the base class; the class gets no other members.
			WriteConstructor(context, className, GeneratorTokenVisibility.Public, "UserConnection userConnection",
				true, "userConnection", new Collection<string>());
			// Closing the context writes the closing tokens; without it the builder would hold
			// unbalanced braces.
			context.Close();
			return builder.ToString();
		}
		#endregion
	}
}

/*
 * Writes generated C# text as nested, indented blocks. A GeneratorContext wraps a TextWriter, and
 * tokens such as regions are opened through WriteToken, which writes their opening text, pushes
 * closeable ones onto OpenedTokens and raises the indentation Level when the token asks for it.
 * Closing removes tokens, lowers Level and lets each token write its closing text. Blank lines
 * between blocks come from the _hasExternalIdent flag, which records whether one is owed before
 * the next token. A token holds its context only from Open on, so its WriteLine works only after
 * it has been opened.
 */
namespace DorraVex.Core.CodeGeneration
{
	using System;
	using System.Collections.Generic;
	using System.CodeDom;
	using DorraVex.Common;
	using System.IO;
	using System.CodeDom.Compiler;
	using System.Text;
	using System.Collections.ObjectModel;

	public class GeneratorContext
	{
		/// <summary>
		/// Open tokens, with the newest at index 0 and the outermost at the end.
		/// </summary>
		private Collection<GeneratorToken> _openedTokens;

		private int _level;
		/// <summary>
		/// True means no blank line is owed; it starts true so the first token is not preceded by
		/// an empty line.
		/// </summary>
		private bool _hasExternalIdent = true;

		public GeneratorContext(TextWriter writer) {
			Writer = writer;
		}
		
		internal string LevelTabs { get; private set; }

		public TextWriter Writer { get; private set; }

		public MemoryStream Stream { get; set; }

		public Collection<GeneratorToken> OpenedTokens {
			get {
				return _openedTokens ?? (_openedTokens = new Collection<GeneratorToken>());
			}
		}

		public int Level {
			get { return _level; }
			// Rebuilds the cached tab prefix on each change, e.g. Level 3 puts three tab
			// characters before every line written by WriteLine.
			private set {
				_level = value;
				var builder = new StringBuilder(_level);
				for (int i = 0; i < _level; i++) {
					builder.Append("\t");
				}
				LevelTabs = builder.ToString();
			}
		}

		/// <summary>
		/// A token without external ident sets the flag to false, so the next token that has one is
		/// preceded by a blank line.
		/// </summary>
		private void CheckTokenExternalIdent(GeneratorToken token) {
			if (!token.HasExternalIdent) {
				_hasExternalIdent = false;
				return;
			}
			if (!_hasExternalIdent) {
				Writer.WriteLine();
				_hasExternalIdent = true;
			}
		}

		private void CloseToken(GeneratorToken token) {
			// Level is lowered before Close so the closing text is written at the token's own
			// indentation, not at its body's.
			if (token.ChangeContextLevel) {
				Level--;
			}
			if (token.HasInternalIdent && !_hasExternalIdent) {
				_hasExternalIdent = true;
				Writer.WriteLine();
			}
			// After the closing text the flag is reset, so a token with external ident is followed
			// by a blank line, while one without leaves the blank line owed.
			token.Close();
			_hasExternalIdent = false;
			CheckTokenExternalIdent(token);
		}

		private void CloseFirstOpenedToken() {
			CloseToken(OpenedTokens[0]);
			OpenedTokens.RemoveAt(0);
		}

		private void PrepareIfHasInternalIdent(GeneratorToken token) {
			if (token.HasInternalIdent) {
				Writer.WriteLine();
				if (token.ChangeContextLevel) {
					_hasExternalIdent = true;
				}
			}
		}

		private void InsertTokenIfCloaseable(GeneratorToken token) {
			if (token.Closeable) {
				OpenedTokens.Insert(0, token);
			}
		}

		public void Close() {
			CloseOpenedTokens(0);
			Writer.Close();					   
		}

		/// <summary>
		/// Closes every open token at topLevel or deeper, innermost first, and removes them
		/// afterwards because the list cannot change during the foreach.
		/// </summary>
		public void CloseOpenedTokens(int topLevel = 0) {
			var closedTokens = new Collection<GeneratorToken>();
			foreach (GeneratorToken openedToken in OpenedTokens) {
				if (openedToken.Level >= topLevel) {
					CloseToken(openedToken);
					closedTokens.Add(openedToken);
				}
			}
			foreach (GeneratorToken token in closedTokens) {
				OpenedTokens.Remove(token);
			}
		}

		/// <summary>
		/// Closes the outermost open token of the given visibility together with every token opened inside it.
		/// </summary>
		public void CloseOpenedTokens(GeneratorTokenVisibility visibility) {
			for (int i = OpenedTokens.Count - 1; i >= 0; i--) {
				GeneratorToken openedToken = OpenedTokens[i];
				var regionToken = openedToken as RegionToken;
				var visibilityToken = openedToken as VisibilityConfigurableToken;
				if ((regionToken != null && regionToken.RegionTokenVisibility == visibility) ||
						(visibilityToken != null && visibilityToken.TokenVisibility == visibility)) {
					CloseOpenedTokens(openedToken.Level);
					return;
				}
			}
		}

		public void WriteToken(GeneratorToken token) {
			// A non-container token on top is closed first. Then an open token of the same type is
			// closed, so the new token becomes its sibling; e.g. opening a second region closes
			// the previous one, unless that one is a custom region, which stays open and takes the
			// new token inside it.
			if (OpenedTokens.Count > 0) {
				if (!OpenedTokens[0].IsContainerToken) {
					CloseFirstOpenedToken();
				}
				if (OpenedTokens.Count > 0 && OpenedTokens[0].TokenType == token.TokenType) {
					var regionToken = OpenedTokens[0] as RegionToken;
					if (regionToken == null || regionToken.RegionTokenType != RegionTokenType.Custom) {
						CloseFirstOpenedToken();
					}
				}
			}
			CheckTokenExternalIdent(token);
			// Order matters: the blank line comes before the opening text, the token is recorded
			// with the level it was opened at, and only then is the indentation raised for its
			// body.
			token.Open(this);
			PrepareIfHasInternalIdent(token);
			InsertTokenIfCloaseable(token);
			token.Level = Level;
			if (token.ChangeContextLevel) {
				Level++;
			}
		}

		public void WriteLine(string text) {
			Writer.WriteLine(LevelTabs + text);
		}
	}

	public abstract class GeneratorToken
	{
		#region Fields: Private

		private GeneratorContext _context;

		#endregion

		#region Properties: Public

		public abstract GeneratorTokenType TokenType { get; }

		public abstract bool Closeable { get; }

		public abstract bool ChangeContextLevel { get; }

		public abstract bool HasInternalIdent { get; }

		public abstract bool HasExternalIdent { get; }
		#endregion

		#region Properties: Protected

		/// <summary>
		/// Null until Open runs.
		/// </summary>
		protected GeneratorContext Context {
			get { return _context; }
		}

		#endregion

		#region Properties: Public

		public string Name { get; internal set; }

		public int Level { get; internal set; }

		public virtual bool IsContainerToken {
			get {
				return true;
			}
		}
		#endregion

		#region Methods: Protected

		protected void WriteLine(string text) {
			Context.WriteLine(text);
		}

		public virtual void Open(GeneratorContext context) {
			_context = context;
		}

		public virtual void Close() {
		}

		#endregion
	}

	/// <summary>
	/// Абстрактный базовый класс для генерируемых CS-файла токенов классов, конструкторов и методов.
	/// </summary>
	/// <example>
	///		<code>
	///			public void GenerateCsFileBody(GeneratorContext context) {
	///				var methodToken = new MethodToken("TestMethod", GeneratorMemberVisibility.Public);
	///				context.WriteToken(methodToken);
	///				SomeGenerator.InsertSomeCode(context);
	///				context.WriteToken(CloseableToken.CloseCurrent());
	///			}
	///		</code>
	/// </example>
	public abstract class CloseableToken : GeneratorToken
	{
		#region Properties: Public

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

		public override bool HasExternalIdent {
			get {
				return true;
			}
		}

		public override bool HasInternalIdent {
			get { return true; }
		}

		public Collection<string> DocumentationBody { get; protected set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Writes each documentation line at the context's current indentation; nothing is written
		/// when the list is null or empty.
		/// </summary>
		protected void WriteDocumentationBody(GeneratorContext context) {
			if (DocumentationBody != null && DocumentationBody.Count > 0) {
				DocumentationBody.ForEach(WriteLine);
			}
		}
		#endregion
	}

	/// <summary>
	/// Базовый класс для генерируемых CS-файла токенов, который содержат в себе свойство <see cref="GeneratorTokenVisibility"/>.
	/// </summary>
	public abstract class VisibilityConfigurableToken : CloseableToken
	{
		#region Properties: Public

		public GeneratorTokenVisibility TokenVisibility { get; protected set; }

		public string TokenVisibilityString {
			// Invariant lower-casing turns an enum member named Public into "public".
			get { return this.TokenVisibility.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture); }
		}
		#endregion
	}

	public class RegionToken : CloseableToken
	{
		#region Constructors: Public

		public RegionToken(RegionTokenType tokenType, string name) {
			this.Name = name;
			_regionTokenType = tokenType;
		}

		public RegionToken(RegionTokenType tokenType, GeneratorTokenVisibility tokenVisibility) {
			_regionTokenType = tokenType;
			_regionTokenVisibility = tokenVisibility;
		}

		public RegionToken(RegionTokenType tokenType) {
			_regionTokenType = tokenType;
			this.IsCustom = true;
		}

		#endregion

		#region Fields: Private

		private readonly RegionTokenType _regionTokenType;
		private readonly GeneratorTokenVisibility _regionTokenVisibility;
		#endregion

		#region Properties: Public

		/// <summary>
		/// Regions do not indent their content, so their body stays at the level of the #region
		/// line.
		/// </summary>
		public override bool ChangeContextLevel {
			get {
				return false;
			}
		}

		public override GeneratorTokenType TokenType {
			get {
				return GeneratorTokenType.Region;
			}
		}
		public RegionTokenType RegionTokenType {
			get {
				return _regionTokenType;
			}
		}

		public GeneratorTokenVisibility RegionTokenVisibility {
			get { return _regionTokenVisibility; }
		}

		public bool IsCustom { get; internal set; }

		#endregion

		#region Methods: Public

		public override void Open(GeneratorContext context) {
			base.Open(context);
			// The label is "Custom" for the type-only constructor, otherwise Name, otherwise the
			// visibility; e.g. a region built with a type and the name Fields writes "#region
			// <type>: Fields".
			WriteLine("#region " + this.RegionTokenType.ToString() + ": " + (this.IsCustom ? "Custom" : string.IsNullOrEmpty(this.Name) ? this.RegionTokenVisibility.ToString() : this.Name));
		}
		#endregion

		#region Methods: Public

		public override void Close() {
			base.Close();
			WriteLine("#endregion");
		}

		#endregion
	}
}

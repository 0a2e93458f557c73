/*
 * Creates and maintains the MSBuild project file and Directory.Build.targets for a standalone
 * package. Apply resolves both paths and writes the project from an embedded template only when
 * the file is missing. It then always reloads the project as XML, rewrites the relative folder
 * path property, rebuilds the "Package References" item group from the package's dependencies and
 * saves the result. The targets file is written once from its own template and is not updated
 * after that. All disk access goes through the injected file and directory wrappers.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using DorraVex.Common;
using DorraVex.Core.DesignMode;
using DorraVex.IO;

namespace DorraVex.Core.Packages
{
	internal class StandalonePackage : IStandalonePackage
	{
		
		#region Constructors: Public

		public StandalonePackage(IFile fileWrapper, IDirectory directoryWrapper) {

			ValidateUtilities.CheckArgumentNull(fileWrapper, nameof(fileWrapper));
			ValidateUtilities.CheckArgumentNull(directoryWrapper, nameof(directoryWrapper));

			_fileWrapper = fileWrapper;
			_directoryWrapper = directoryWrapper;
			
		}
		
		#endregion

		#region Fields: Constants

		/// <summary>
		/// Placeholder in the Directory.Build.targets template that
		/// GetDirectoryBuildTargetsTemplate replaces with the package name.
		/// </summary>
		private const string PackageNameTemplate = "#PackageName#";

		#endregion

		#region Fields: Private

		private readonly IFile _fileWrapper;
		private readonly IDirectory _directoryWrapper;

		#endregion

		#region Properties: Private

		/// <summary>
		/// Expression-bodied, so each access reads the embedded resource again and nothing is
		/// cached.
		/// </summary>
		private static string StandalonePackageProjectTemplate => GetTemplate("StandalonePackage.csproj.tpl");

		private static string DirectoryBuildTargetsTemplate => GetTemplate("Directory.Build.targets.tpl");


		#endregion

		#region Methods: Private

		/// <summary>
		/// All General packages point at the one shared assembly path, with backslashes turned into
		/// forward slashes. Assembly packages point at their own dll; for example, name Foo gives
		/// $(RelativePkgFolderPath)/Foo/$(StandalonePackageAssemblyPath)/Foo.dll. Other package
		/// types throw.
		/// </summary>
		private static string GetHintPath(Package package) {
			switch (package.PackageType) {
				case PackageType.General:
					return "$(RelativePkgFolderPath)/../" + FileDesignModePathBuilder.AssemblyPath.Replace('\\', '/');
				case PackageType.Assembly:
					return $"$(RelativePkgFolderPath)/{package.Name}/$(StandalonePackageAssemblyPath)/{package.Name}.dll";
				default:
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Pairs with GetHintPath: the Include value is the shared assembly's file name without
		/// extension for General packages, or the package name for Assembly packages.
		/// </summary>
		private static string GetReferenceInclude(Package package) {
			switch (package.PackageType) {
				case PackageType.General:
					return Path.GetFileNameWithoutExtension(FileDesignModePathBuilder.AssemblyPath);
				case PackageType.Assembly:
					return package.Name;
				default:
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Reads the whole named manifest resource of the executing assembly as one string.
		/// </summary>
		private static string GetTemplate(string templateName) {
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(templateName)) {
				using (var sr = new StreamReader(stream)) {
					return sr.ReadToEnd();
				}
			}
		}

		private static string GetDirectoryBuildTargetsTemplate(string packageName) {
			return DirectoryBuildTargetsTemplate.Replace(PackageNameTemplate, packageName);
		}

		/// <summary>
		/// Returns the first node at xmlPath whose Label attribute equals label exactly; nodes
		/// without a Label attribute never match, and null comes back when nothing matches.
		/// </summary>
		private static XmlNode FindXmlNodeByLabel(XmlDocument xmlDocument, string xmlPath, string label) {
			XmlNodeList nodes = xmlDocument.SelectNodes(xmlPath);
			if (nodes is null) {
				return null;
			}
			return nodes.Cast<XmlNode>().FirstOrDefault(node => node.Attributes["Label"]?.Value == label);
		}

		private static XmlNode FindXmlNodeByName(XmlNode xmlNode, string name) {
			return xmlNode.ChildNodes.Cast<XmlNode>().FirstOrDefault(node => node.Name == name);
		}

		private static XmlNode FindXmlNodeByLabelAndName(XmlDocument xmlDocument, string xmlPath, string label, string name) {
			XmlNode xmlNode = FindXmlNodeByLabel(xmlDocument, xmlPath, label);
			return FindXmlNodeByName(xmlNode, name);
		}

		private static void UpdateRelativeCurrentPkgFolderPath(XmlDocument project, string relativeProjectPath) {
			XmlNode xmlNode =
				FindXmlNodeByLabelAndName(project, "Project/PropertyGroup", "Path", "RelativeCurrentPkgFolderPath");
			xmlNode.InnerText = ConvertToReverseRelativePath(relativeProjectPath);
		}

		/// <summary>
		/// Counts both '/' and '\' separators and emits one ".." per separator. For example,
		/// "Pkg/Sub/Proj" has two separators and gives "../../", while a path with no separator
		/// gives an empty string.
		/// </summary>
		private static string ConvertToReverseRelativePath(string relativePath) {
			int separatorCount = relativePath.Count(chr => chr == '/' || chr == '\\');
			if (separatorCount != 0) {
				return string.Join("/", Enumerable.Repeat("..", separatorCount)) + '/';
			}
			return string.Empty;
		}
		
		/// <summary>
		/// The value is assigned to InnerXml, so it is parsed as markup rather than stored as plain
		/// text.
		/// </summary>
		private static void CreateXmlNodeAndAppendChild(XmlDocument project, XmlNode node, string name, string value) {
			XmlNode xmlNode = project.CreateNode(XmlNodeType.Element, name, string.Empty);
			xmlNode.InnerXml = value;
			node.AppendChild(xmlNode);
		}

		/// <summary>
		/// The item group is cleared first, so repeated Apply calls rebuild the references instead
		/// of appending duplicates; the General reference is added before the Assembly ones.
		/// </summary>
		private static void ApplyPackageDependencies(XmlDocument project, Package package) {
			XmlNode itemGroup = FindXmlNodeByLabel(project, "Project/ItemGroup", "Package References");
			RemoveAllChildren(itemGroup);
			ApplyGeneralPackageDependency(project, package, itemGroup);
			ApplyStandalonePackageDependencies(project, package, itemGroup);
		}

		/// <summary>
		/// ChildNodes is a live list, so the loop keeps removing FirstChild until none is left
		/// rather than iterating a list that shrinks while it is read.
		/// </summary>
		private static void RemoveAllChildren(XmlNode xmlNode) {
			while (xmlNode.HasChildNodes) {
				xmlNode.RemoveChild(xmlNode.FirstChild);
			}
		}

		private static void ApplyStandalonePackageDependencies(XmlDocument project, Package package, XmlNode itemGroup) {
			var dependencies = package.DependsOn.Where(pkg => pkg.PackageType == PackageType.Assembly);
			foreach (Package dependency in dependencies) {
				CreateReference(project, itemGroup, dependency);
			}
		}

		/// <summary>
		/// Only the first General dependency is referenced, because every General package resolves
		/// to the same shared assembly.
		/// </summary>
		private static void ApplyGeneralPackageDependency(XmlDocument project, Package package, XmlNode itemGroup) {
			Package generalDependency = package.DependsOn.FirstOrDefault(pkg => pkg.PackageType == PackageType.General);
			if (generalDependency != null) {
				CreateReference(project, itemGroup, generalDependency);
			}
		}

		private static void CreateXmlAttributeAndAppend(XmlDocument project, XmlNode node, string name, string value) {
			XmlAttribute attribute = project.CreateAttribute(name);
			attribute.Value = value;
			node.Attributes.Append(attribute);
		}

		/// <summary>
		/// Besides Include and HintPath, each reference is written with SpecificVersion False and
		/// Private False.
		/// </summary>
		private static void CreateReference(XmlDocument project, XmlNode itemGroup, Package package) {
			XmlNode referenceXmlNode = project.CreateNode(XmlNodeType.Element, "Reference", string.Empty);
			CreateXmlAttributeAndAppend(project, referenceXmlNode, "Include", GetReferenceInclude(package));
			CreateXmlNodeAndAppendChild(project, referenceXmlNode, "HintPath", GetHintPath(package));
			CreateXmlNodeAndAppendChild(project, referenceXmlNode, "SpecificVersion", "False");
			CreateXmlNodeAndAppendChild(project, referenceXmlNode, "Private", "False");
			itemGroup.AppendChild(referenceXmlNode);
		}
		
		/// <summary>
		/// Writes with tab indentation and no XML declaration. Flush runs before the StringWriter
		/// is read so that all buffered output is in the string.
		/// </summary>
		private void SaveProject(string projectPath, XmlDocument project) {
			using (var sw = new StringWriter()) {
				var xmlSettings = new XmlWriterSettings {
					Indent = true,
					IndentChars = "\t",
					OmitXmlDeclaration = true
				};
				using (XmlWriter writer = XmlWriter.Create(sw, xmlSettings)) {
					project.WriteTo(writer);
					writer.Flush();
					_fileWrapper.WriteAllText(projectPath, sw.GetStringBuilder().ToString());
				}
			}
		}

		private XmlDocument LoadProject(string projectPath) {		
			string projectContent = _fileWrapper.ReadAllText(projectPath);
			var document = new XmlDocument();
			document.LoadXml(projectContent);
			return document;
		}
		
		/// <summary>
		/// Runs on every Apply, including right after the project is created from the template, so
		/// the template's path and references are always replaced with this package's values.
		/// </summary>
		private void UpdateProject(Package package, string projectPath) {
			XmlDocument project = LoadProject(projectPath);	
			UpdateRelativeCurrentPkgFolderPath(project, package.ProjectPath);
			ApplyPackageDependencies(project, package);
			SaveProject(projectPath, project);
		}

		/// <summary>
		/// FileInfo is used only to get the parent directory name from the path; the existence
		/// check and the creation go through the wrapper.
		/// </summary>
		private void CreateDirectoryIfNotExists(string projectPath) {
			
			var file = new FileInfo(projectPath);
			
			if (_directoryWrapper.Exists(file.DirectoryName)) {
				return;
			}
			
			_directoryWrapper.CreateDirectory(file.DirectoryName);
			
		}
		
		/// <summary>
		/// An existing project is left as it is here; its content is updated afterwards by
		/// UpdateProject.
		/// </summary>
		private void CreateProjectIfNotExists(string projectPath) {
			
			if (_fileWrapper.Exists(projectPath)) {
				return;
			}
			
			CreateDirectoryIfNotExists(projectPath);
			_fileWrapper.WriteAllText(projectPath, StandalonePackageProjectTemplate);
			
		}

		/// <summary>
		/// An existing targets file is never overwritten.
		/// </summary>
		private void CreateDirectoryBuildTargets(string packageName, string directoryBuildTargetsPath) {

			if (_fileWrapper.Exists(directoryBuildTargetsPath)) {
				return;
			}

			_fileWrapper.WriteAllText(directoryBuildTargetsPath, GetDirectoryBuildTargetsTemplate(packageName));

		}

		#endregion
		
		#region Methods: Public

		/// <summary>
		/// Throws ArgumentException for a package that is not standalone. The project is created
		/// before it is updated because UpdateProject reads it from disk.
		/// </summary>
		public void Apply(Package package) {

			if (package.IsStandalone == false) {
				throw new ArgumentException(nameof(package));
			}

			string projectPath = FileDesignModePathBuilder.GetStandalonePackageProjectFileAbsolutePath(package.Name, package.ProjectPath);
			
			CreateProjectIfNotExists(projectPath);
			UpdateProject(package, projectPath);

			string directoryBuildTargetsPath = FileDesignModePathBuilder.GetDirectoryBuildTargetsFileAbsolutePath(package.Name, package.ProjectPath);

			CreateDirectoryBuildTargets(package.Name, directoryBuildTargetsPath);

		}

		#endregion
		
	}
}

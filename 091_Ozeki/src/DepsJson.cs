/*
 * Typed model that System.Text.Json fills from a .NET deps.json dependency manifest. DepsJson
 * holds the top-level targets and libraries maps, each Target lists one library's dependencies and
 * its runtime and runtime-specific assets, and Library carries package metadata. DependencyResult
 * has no JSON mapping and pairs a path with an asset type.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Ozeki
{
	public class DepsJson
	{
		[JsonPropertyName("targets")]
		public Dictionary<string, Dictionary<string, Target>>? Targets { get; set; }
		[JsonPropertyName("libraries")]
		public Dictionary<string, Library>? Libraries { get; set; }
	}

	public class DependencyResult
	{
		public string? Path { get; set; }
		public string? AssetType { get; set; }
	}

	public class Library
	{
		[JsonPropertyName("type")]
		public string? Type { get; set; }
		[JsonPropertyName("serviceable")]
		public bool Serviceable { get; set; }
		[JsonPropertyName("sha512")]
		public string? Sha512 { get; set; }
		[JsonPropertyName("path")]
		public string? Path { get; set; }
		[JsonPropertyName("hashPath")]
		public string? HashPath { get; set; }
	}

	public class Target
	{
		/// <summary>
		/// Without a JsonPropertyName this binds only to a member literally named LibraryName, so
		/// otherwise it stays null until code sets it.
		/// </summary>
		public string? LibraryName { get; set; }
		[JsonPropertyName("dependencies")]
		public Dictionary<string, string>? Dependencies { get; set; }
		[JsonPropertyName("runtime")]
		public Dictionary<string, RuntimeDetail>? Runtimes { get; set; }
		[JsonPropertyName("runtimeTargets")]
		public Dictionary<string, RuntimeTargetDetail>? RuntimeTargets { get; set; }

	}

	public class RuntimeTargetDetail
	{
		[JsonPropertyName("rid")]
		public string? Rid { get; set; }
		[JsonPropertyName("assetType")]
		public string? AssetType { get; set; }
		[JsonPropertyName("assemblyVersion")]
		public string? AssemblyVersion { get; set; }
		[JsonPropertyName("fileVersion")]
		public string? FileVersion { get; set; }
	}

	public class RuntimeDetail
	{
		[JsonPropertyName("assemblyVersion")]
		public string? AssemblyVersion { get; set; }

		[JsonPropertyName("fileVersion")]
		public string? FileVersion { get; set; }
	}
}

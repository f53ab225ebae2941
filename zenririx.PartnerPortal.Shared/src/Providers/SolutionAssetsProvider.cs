using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using zenririx.PartnerPortal.Shared.Entities.Assets;
using System;
using System.Linq;

namespace zenririx.PartnerPortal.Shared.Providers
{
	/// <summary>
	/// Provides ability to load and save solution assets.
	/// </summary>
	public class SolutionAssetsProvider
	{
		/// <summary>
		/// Gets the ID of the solution this instance refers to.
		/// </summary>
		public Guid SolutionId { get; private set; }

		/// <summary>
		/// Gets the backing client context.
		/// </summary>
		public ClientContext Context { get; private set; }

		/// <summary>
		/// Gets the backing web.
		/// </summary>
		private Web Web => Context?.Web;

		/// <summary>
		/// Creates a new SolutionAssetsProvider instance.
		/// </summary>
		public SolutionAssetsProvider(ClientContext context, Guid solutionId)
		{
			this.Context = context;
			this.SolutionId = solutionId;
		}

		/// <summary>
		/// Loads solutions assets.
		/// </summary>
		public SolutionAssets Load() => this.LoadAll().FirstOrDefault(s => s.SolutionId == this.SolutionId);

		/// <summary>
		/// Saves solution assets.
		/// </summary>
		/// <param name="solutionAssets"></param>
		public void Save(SolutionAssets solutionAssets)
		{
			// Save reads the whole property first, so entries of other solutions are written back
			// unchanged.
			var globalAssets = this.LoadAll();
			var index = globalAssets.FindIndex(a => a.SolutionId == this.SolutionId);
			// FindIndex gives -1 when no entry has this solution ID, and then the assets are
			// appended. Only the first matching entry is replaced.
			if (0 <= index)
			{
				globalAssets[index] = solutionAssets;
			}
			else
			{
				globalAssets.Add(solutionAssets);
			}

			this.SaveAll(globalAssets);
		}

		/// <summary>
		/// Loads all solution assets.
		/// </summary>
		private GlobalAssets LoadAll()
		{
			GlobalAssets globalAssets = null;

			this.Context.Load(this.Web, w => w.AllProperties);
			// AllProperties must be loaded before FieldValues can be read.
			this.Context.ExecuteQueryRetry(); // Load it NOW!

			if (this.Web.AllProperties.FieldValues.TryGetValue("sb_solutionassets", out var fieldValue))
			{
				// A missing property, a non-string value or an empty string all lead to a new
				// empty GlobalAssets.
				if (fieldValue is string currentJson && !string.IsNullOrEmpty(currentJson))
				{
					var serializeSettings = GetSerializeSettings();
					globalAssets = JsonConvert.DeserializeObject<GlobalAssets>(currentJson, serializeSettings);
				}
			}

			// Deserializing the JSON text "null" also yields null here.
			if (null == globalAssets)
			{
				globalAssets = new GlobalAssets();
			}

			return globalAssets;
		}

		/// <summary>
		/// Saves all solution assets.
		/// </summary>
		private void SaveAll(GlobalAssets globalAssets)
		{
			// These are the same settings LoadAll uses, so the camelCase names read back as
			// written.
			var serializeSettings = GetSerializeSettings();
			var newJson = JsonConvert.SerializeObject(globalAssets, serializeSettings);
			// This relies on AllProperties having been loaded by LoadAll earlier in Save.
			this.Web.AllProperties["sb_solutionassets"] = newJson;
			this.Web.Update();
			this.Context.ExecuteQueryRetry(); // Store it NOW!
		}

		/// <summary>
		/// Creates and returns serialize settings.
		/// </summary>
		private static JsonSerializerSettings GetSerializeSettings() => new JsonSerializerSettings()
		{
			Formatting = Formatting.Indented,
			NullValueHandling = NullValueHandling.Ignore,
			ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
		};
	}
}

/*
 * Describes one vehicle on a rental application, with identifiers, description and timestamps.
 */
using System;
using FENLATIA.Data.Portable.Models.Applications;
using Newtonsoft.Json;

namespace TorreLor.Model
{
	public class VehicleModel
	{
		public int ID { get; set; }
		public int AppID { get; set; }
		public VehicleType VehicleType { get; set; }
		/// <summary>
		/// Guid.Empty and 0 mean no linked prospect or file.
		/// </summary>
		public Guid ProspectGUID { get; set; } = Guid.Empty;
		/// <summary>
		/// Text fields default to empty strings, while Colour stays null.
		/// </summary>
		public String Make { get; set; } = "";
		public String Model { get; set; } = "";
		public bool PrimaryVehicle { get; set; }
		public int UploadedFileID { get; set; }
		public String Registration { get; set; } = "";
		public String Comments { get; set; } = "";
		/// <summary>
		/// Epoch marks an unset date. VehicleCategory uses LastUpdatedUTC to pick the newest
		/// vehicle.
		/// </summary>
		public DateTime DateAddedUTC { get; set; } = Globals.Epoch;
		public DateTime LastUpdatedUTC { get; set; } = Globals.Epoch;
		public String LastModifiedBy { get; set; } = "";
		public int OriginalID { get; set; }


		public int ModelYear { get; set; }
		public string Colour { get; set; }

	}
}

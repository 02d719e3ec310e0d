namespace Jalranor.SecretarySystem.Data.Local.Migrations {
	using System.Data.Entity;
	using System.Data.Entity.Migrations;
	using System.Linq;
	using Jalranor.Common.Enum;
	using Jalranor.SecretarySystem.Data.Local.Entity;

	public partial class SecretarySystemConfiguration : DbMigrationsConfiguration<SecretarySystemUnitOfWork> {
		/// <summary>
		/// Seeds State rows for each country in turn, keyed on StateId so the method can run on
		/// every migration without creating duplicates. Each block looks up its country first and
		/// then upserts that country's states, so the lookup must stay ahead of its block. States
		/// dropped from these lists are never deleted from the database; they just stop being
		/// updated.
		/// </summary>
		private void SeedStates(SecretarySystemUnitOfWork context) {
			// This query goes to the database, so the Country row must already be saved; countries
			// only added to the context and not yet saved are not found. If no row has this code,
			// FirstOrDefault gives null and reading country.CountryId below throws before any
			// state of the batch is added.
			Country country = context.Countries.Where(x => x.Code == "AU").FirstOrDefault();
			// AddOrUpdate matches existing rows by StateId alone and overwrites Code, Description
			// and CountryId from these values. StateId therefore has to stay stable for each
			// region; giving a region a new StateId adds a second row instead of updating the old
			// one. Code is not unique across countries. For example, "NA" is both Namur and
			// Nayarit, and "WV" is both West Flanders and West Virginia, which is why some
			// identifiers carry a country suffix such as NA_BE or WV_BE. Setting both Country and
			// CountryId keeps the navigation property and the foreign key in agreement when the
			// entity is attached.
			context.States.AddOrUpdate(c => c.StateId,

				//AUS
				new State {
					StateId = StateIds.QL,
					Code = "QL",
					Description = "Queensland",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.VI,
					Code = "VI",
					Description = "Victoria",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.TS,
					Code = "TS",
					Description = "Tasmania",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.SA,
					Code = "SA",
					Description = "South Australia",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.WN,
					Code = "WN",
					Description = "Western Australia",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.SW,
					Code = "SW",
					Description = "New South Wales",
					Country = country,
					CountryId = country.CountryId
				}
			);

			//CAN
			country = context.Countries.Where(x => x.Code == "CA").FirstOrDefault();
			// Same upsert as above, for the country found by code "CA". The StateIds.CA further
			// down is a state identifier and has no link to this country code.
			context.States.AddOrUpdate(c => c.StateId,

				//CAN
				new State {
					StateId = StateIds.AB,
					Code = "AB",
					Description = "Alberta",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BC,
					Code = "BC",
					Description = "British Columbia",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MB,
					Code = "MB",
					Description = "Manitoba",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.NB,
					Code = "NB",
					Description = "New Brunswick",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.NF,
					Code = "NF",
					Description = "Newfoundland and Labrador",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.NT,
					Code = "NT",
					Description = "Northwest Territories",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.NS,
					Code = "NS",
					Description = "Nova Scotia",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.NU,
					Code = "NU",
					Description = "Nunavut",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.ON,
					Code = "ON",
					Description = "Ontario",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.PE,
					Code = "PE",
					Description = "Prince Edward Island",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.QC,
					Code = "QC",
					Description = "Quebec",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.SK,
					Code = "SK",
					Description = "Saskatchewan",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.YT,
					Code = "YT",
					Description = "Yukon",
					Country = country,
					CountryId = country.CountryId
				}

			);

			//FRA
			country = context.Countries.Where(x => x.Code == "FR").FirstOrDefault();
			// Only one region is seeded for this country. Further regions can be added here with
			// their own StateIds.
			context.States.AddOrUpdate(c => c.StateId,

				//FRA
				new State {
					StateId = StateIds.BD,
					Code = "BD",
					Description = "Bouches-du-Rhône",
					Country = country,
					CountryId = country.CountryId
				}

			);

			//BE
			country = context.Countries.Where(x => x.Code == "BE").FirstOrDefault();
			// Belgian provinces. WV_BE and NA_BE keep these apart from the states elsewhere that
			// use the same two-letter codes.
			context.States.AddOrUpdate(c => c.StateId,

				//BE
				new State {
					StateId = StateIds.AN,
					Code = "AN",
					Description = "Antwerp",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.OV,
					Code = "OV",
					Description = "East Flanders",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.VB,
					Code = "VB",
					Description = "Flemish Brabant",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.LI,
					Code = "LI",
					Description = "Limburg",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.WV_BE,
					Code = "WV",
					Description = "West Flanders",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.HT,
					Code = "HT",
					Description = "Hainaut",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.LG,
					Code = "LG",
					Description = "Liège",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.LX,
					Code = "LX",
					Description = "Luxembourg",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.NA_BE,
					Code = "NA",
					Description = "Namur",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BW,
					Code = "BW",
					Description = "Walloon Brabant",
					Country = country,
					CountryId = country.CountryId
				}

			);

			//MX
			country = context.Countries.Where(x => x.Code == "MX").FirstOrDefault();
			// Mexican states. Any Code here that repeats one used by another country still needs
			// its own StateId, because the match is made on StateId.
			context.States.AddOrUpdate(c => c.StateId,
				new State {
					StateId = StateIds.AG,
					Code = "AG",
					Description = "Aguascalientes",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BJ,
					Code = "BJ",
					Description = "Baja California",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BS,
					Code = "BS",
					Description = "Baja California Sur",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.CM,
					Code = "CM",
					Description = "Campeche",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.CP,
					Code = "CP",
					Description = "Chiapas",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.CH,
					Code = "CH",
					Description = "Chihuahua",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.CU,
					Code = "CU",
					Description = "Coahuila",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.CL,
					Code = "CL",
					Description = "Colima",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.DF,
					Code = "DF",
					Description = "Distrito Federal",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.DU,
					Code = "DU",
					Description = "Durango",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.GT,
					Code = "GT",
					Description = "Guanajuato",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.GR,
					Code = "GR",
					Description = "Guerrero",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.HG,
					Code = "HG",
					Description = "Hidalgo",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.JA,
					Code = "JA",
					Description = "Jalisco",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.EM,
					Code = "EM",
					Description = "Mexico",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MC,
					Code = "MC",
					Description = "Michoacan",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MR,
					Code = "MR",
					Description = "Morelos",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.NA,
					Code = "NA",
					Description = "Nayarit",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.NL,
					Code = "NL",
					Description = "Nuevo Leon",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.OA,
					Code = "OA",
					Description = "Oaxaca",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.PU,
					Code = "PU",
					Description = "Puebla",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.QE,
					Code = "QE",
					Description = "Queretaro",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.QR,
					Code = "QR",
					Description = "Quintana Roo",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.SL,
					Code = "SL",
					Description = "San Luis Potosi",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.SI,
					Code = "SI",
					Description = "Sinaloa",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.SO,
					Code = "SO",
					Description = "Sonora",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.TB,
					Code = "TB",
					Description = "Tabasco",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.TM,
					Code = "TM",
					Description = "Tamaulipas",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.TL,
					Code = "TL",
					Description = "Tlaxcala",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.VE,
					Code = "VE",
					Description = "Veracruz",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.YU,
					Code = "YU",
					Description = "Yucatan",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.ZA,
					Code = "ZA",
					Description = "Zacatecas",
					Country = country,
					CountryId = country.CountryId
				}
			);

			//NZ
			country = context.Countries.Where(x => x.Code == "NZ").FirstOrDefault();
			// StateIds.AU below is the identifier for Auckland. It is unrelated to the country
			// code "AU" used for the first block.
			context.States.AddOrUpdate(c => c.StateId,

				//NZ
				new State {
					StateId = StateIds.CN,
					Code = "CN",
					Description = "Canterbury",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.AU,
					Code = "AU",
					Description = "Auckland",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BP,
					Code = "BP",
					Description = "Bay of Plenty",
					Country = country,
					CountryId = country.CountryId
				}
			);

			//US
			country = context.Countries.Where(x => x.Code == "US ").FirstOrDefault();
			// The country is looked up by exactly this literal. Whether a stored code matches it
			// is decided by the database's string comparison rules, not by C#. AP and AE are
			// seeded as states of this country even though they are postal military designations
			// rather than regions.
			context.States.AddOrUpdate(c => c.StateId,
				new State {
					StateId = StateIds.AK,
					Code = "AK",
					Description = "Alaska",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.AL,
					Code = "AL",
					Description = "Alabama",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.AR,
					Code = "AR",
					Description = "Arkansas",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.AZ,
					Code = "AZ",
					Description = "Arizona",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.CA,
					Code = "CA",
					Description = "California",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.CO,
					Code = "CO",
					Description = "Colorado",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.CT,
					Code = "CT",
					Description = "Connecticut",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.DC,
					Code = "DC",
					Description = "District Of Columbia",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.DE,
					Code = "DE",
					Description = "Delaware",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.FL,
					Code = "FL",
					Description = "Florida",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.GA,
					Code = "GA",
					Description = "Georgia",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.HI,
					Code = "HI",
					Description = "Hawaii",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.IA,
					Code = "IA",
					Description = "Iowa",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.ID,
					Code = "ID",
					Description = "Idaho",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.IL,
					Code = "IL",
					Description = "Illinois",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.IN,
					Code = "IN",
					Description = "Indiana",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.KS,
					Code = "KS",
					Description = "Kansas",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.KY,
					Code = "KY",
					Description = "Kentucky",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.LA,
					Code = "LA",
					Description = "Louisiana",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MA,
					Code = "MA",
					Description = "Massachusetts",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MD,
					Code = "MD",
					Description = "Maryland",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.ME,
					Code = "ME",
					Description = "Maine",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MI,
					Code = "MI",
					Description = "Michigan",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MN,
					Code = "MN",
					Description = "Minnesota",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MO,
					Code = "MO",
					Description = "Missouri",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MS,
					Code = "MS",
					Description = "Mississippi",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MT,
					Code = "MT",
					Description = "Montana",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.NC,
					Code = "NC",
					Description = "North Carolina",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.ND,
					Code = "ND",
					Description = "North Dakota",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.NE,
					Code = "NE",
					Description = "Nebraska",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.NH,
					Code = "NH",
					Description = "New Hampshire",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.NJ,
					Code = "NJ",
					Description = "New Jersey",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.NM,
					Code = "NM",
					Description = "New Mexico",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.NV,
					Code = "NV",
					Description = "Nevada",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.NY,
					Code = "NY",
					Description = "New York",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.OH,
					Code = "OH",
					Description = "Ohio",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.OK,
					Code = "OK",
					Description = "Oklahoma",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.OR,
					Code = "OR",
					Description = "Oregon",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.PA,
					Code = "PA",
					Description = "Pennsylvania",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.PR,
					Code = "PR",
					Description = "Puerto Rico",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.RI,
					Code = "RI",
					Description = "Rhode Island",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.SC,
					Code = "SC",
					Description = "South Carolina",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.SD,
					Code = "SD",
					Description = "South Dakota",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.TN,
					Code = "TN",
					Description = "Tennessee",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.TX,
					Code = "TX",
					Description = "Texas",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.UT,
					Code = "UT",
					Description = "Utah",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.VA,
					Code = "VA",
					Description = "Virginia",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.VT,
					Code = "VT",
					Description = "Vermont",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.WA,
					Code = "WA",
					Description = "Washington",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.WI,
					Code = "WI",
					Description = "Wisconsin",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.WV,
					Code = "WV",
					Description = "West Virginia",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.WY,
					Code = "WY",
					Description = "Wyoming",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.AP,
					Code = "AP",
					Description = "APO - military address",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.AE,
					Code = "AE",
					Description = "AEO - Military ship board address",
					Country = country,
					CountryId = country.CountryId
				}
			);

			//VI
			country = context.Countries.Where(x => x.Code == "VI").FirstOrDefault();
			// Looked up as its own country rather than under the previous block, so Saint Thomas
			// carries this country's CountryId.
			context.States.AddOrUpdate(c => c.StateId,

				//USVI
				new State {
					StateId = StateIds.ST,
					Code = "ST",
					Description = "Saint Thomas",
					Country = country,
					CountryId = country.CountryId
				}

			);

			//XX
			country = context.Countries.Where(x => x.Code == "XX").FirstOrDefault();
			// The "Unknown" state belongs to the "XX" country, so a record whose region is not
			// known can still point at a State. That country row has to exist like any other, or
			// this block throws.
			context.States.AddOrUpdate(c => c.StateId,

				new State {
					StateId = StateIds.XX,
					Code = "XX",
					Description = "Unknown",
					Country = country,
					CountryId = country.CountryId
				}
			);

			// The code literal is passed to the database as written. Whether it matches the stored
			// country code depends on the database collation, because this LINQ query is
			// translated to SQL.
			country = context.Countries.FirstOrDefault(c => c.Code == "br");
			// Brazilian states. Many of these codes, such as AL, AP, MA, MT, PA and SC, repeat the
			// codes of states seeded earlier. They use _BR identifiers so that the StateId match
			// does not overwrite those other rows.
			context.States.AddOrUpdate(s => s.StateId,

				new State {
					StateId = StateIds.AC,
					Code = "AC",
					Description = "Acre",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.AL_BR,
					Code = "AL",
					Description = "Alagoas",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.AP_BR,
					Code = "AP",
					Description = "Amapá",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.AM,
					Code = "AM",
					Description = "Amazonas",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BA,
					Code = "BA",
					Description = "Bahia",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.CE,
					Code = "CE",
					Description = "Ceará",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.DF_BR,
					Code = "DF",
					Description = "Distrito Federal",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.ES,
					Code = "ES",
					Description = "Espírito Santo",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.GO,
					Code = "GO",
					Description = "Goiás",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MA_BR,
					Code = "MA",
					Description = "Maranhão",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MT_BR,
					Code = "MT",
					Description = "Mato Grosso",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MS_BR,
					Code = "MS",
					Description = "Mato Grosso do Sul",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MG,
					Code = "MG",
					Description = "Minas Gerais",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.PA_BR,
					Code = "PA",
					Description = "Pará",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.PB,
					Code = "PB",
					Description = "Paraíba",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.PR_BR,
					Code = "PR",
					Description = "Paraná",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.PE_BR,
					Code = "PE",
					Description = "Pernambuco",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.PI,
					Code = "PI",
					Description = "Piaui",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.RJ,
					Code = "RJ",
					Description = "Rio de Janeiro",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.RN,
					Code = "RN",
					Description = "Rio Grande do Norte",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.RS,
					Code = "RS",
					Description = "Rio Grande do Sul",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.RO,
					Code = "RO",
					Description = "Rondônia",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.RR,
					Code = "RR",
					Description = "Roraima",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.SC_BR,
					Code = "SC",
					Description = "Santa Catarina",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.SP,
					Code = "SP",
					Description = "São Paulo",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.SE,
					Code = "SE",
					Description = "Sergipe",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.TO,
					Code = "TO",
					Description = "Tocantins",
					Country = country,
					CountryId = country.CountryId
				}
			);
		}	// SeedStates

	}	// class SecretarySystemConfiguration
}	// namespace

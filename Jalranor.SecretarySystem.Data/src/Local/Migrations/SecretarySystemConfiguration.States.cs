/*
 * Seeds the States lookup table through Entity Framework migrations, using one private method of
 * the partial migrations configuration class. For each country it loads the Country row by its
 * two-letter Code. It then passes that country's fixed list of states, provinces or regions to
 * AddOrUpdate, keyed on StateId. Because the match is on StateId, running the seed again updates
 * existing rows in place instead of inserting copies. The Country rows must already be readable
 * from the database before this runs. The staged changes only reach the database when the caller
 * saves the context, since nothing here calls SaveChanges.
 */
namespace Jalranor.SecretarySystem.Data.Local.Migrations {
	using System.Data.Entity;
	using System.Data.Entity.Migrations;
	using System.Linq;
	using Jalranor.Common.Enum;
	using Jalranor.SecretarySystem.Data.Local.Entity;

	public partial class SecretarySystemConfiguration : DbMigrationsConfiguration<SecretarySystemUnitOfWork> {
		/// <summary>
		/// Works through the countries one block at a time: look up the country, then upsert all of
		/// its states in one AddOrUpdate call. The same local variable country is reassigned before
		/// each block, so every block must start with its own lookup before its State initializers
		/// read it. The Code values are not unique across countries: "NA" is both Namur and
		/// Nayarit, "WV" is both West Flanders and West Virginia, and "PE" is both Prince Edward
		/// Island and Pernambuco. A lookup by Code alone can therefore return several rows, and
		/// only StateId tells them apart.
		/// </summary>
		private void SeedStates(SecretarySystemUnitOfWork context) {
			// The Where runs as a query against the database, so a Country that was added to this
			// context but not yet saved is not found. If no row has Code "AU", FirstOrDefault
			// returns null. Reading country.CountryId in the first initializer then throws a
			// NullReferenceException. That aborts the method, and none of this block or the later
			// blocks get staged. The same holds for every later lookup: each country code used
			// below must exist, or the method stops at that block's first State.
			Country country = context.Countries.Where(x => x.Code == "AU").FirstOrDefault();
			// AddOrUpdate takes c => c.StateId as the identifier. For each State it looks up an
			// existing row with the same StateId. A matching row has its values overwritten with
			// the ones given here; an unmatched one is added. For example, if the Queensland row's
			// Description was edited in the database, the next seed sets it back to "Queensland".
			// Rows whose StateId is not listed are left alone, because AddOrUpdate never deletes.
			// Country and CountryId both point at the same loaded country, so the navigation
			// property and the foreign key agree. Because that Country is already tracked,
			// attaching it here does not insert it again.
			context.States.AddOrUpdate(c => c.StateId,

				//AUS
				new State {
					StateId = StateIds.AU_Queensland,
					Code = "QL",
					Description = "Queensland",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.AU_Victoria,
					Code = "VI",
					Description = "Victoria",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.AU_Tasmania,
					Code = "TS",
					Description = "Tasmania",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.AU_South_Australia,
					Code = "SA",
					Description = "South Australia",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.AU_Western_Australia,
					Code = "WN",
					Description = "Western Australia",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.AU_New_South_Wales,
					Code = "SW",
					Description = "New South Wales",
					Country = country,
					CountryId = country.CountryId
				}
			);

			//CAN
			country = context.Countries.Where(x => x.Code == "CA").FirstOrDefault();
			// Same upsert as above, for the country found by code "CA". The StateIds.California further
			// down is a state identifier and has no link to this country code.
			context.States.AddOrUpdate(c => c.StateId,

				//CAN
				new State {
					StateId = StateIds.CA_Alberta,
					Code = "AB",
					Description = "Alberta",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.CA_British_Columbia,
					Code = "BC",
					Description = "British Columbia",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.CA_Manitoba,
					Code = "MB",
					Description = "Manitoba",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.CA_New_Brunswick,
					Code = "NB",
					Description = "New Brunswick",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.CA_Newfoundland_and_Labrador,
					Code = "NF",
					Description = "Newfoundland and Labrador",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.CA_Northwest_Territories,
					Code = "NT",
					Description = "Northwest Territories",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.CA_Nova_Scotia,
					Code = "NS",
					Description = "Nova Scotia",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.CA_Nunavut,
					Code = "NU",
					Description = "Nunavut",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.CA_Ontario,
					Code = "ON",
					Description = "Ontario",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.CA_Prince_Edward_Island,
					Code = "PE",
					Description = "Prince Edward Island",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.CA_Quebec,
					Code = "QC",
					Description = "Quebec",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.CA_Saskatchewan,
					Code = "SK",
					Description = "Saskatchewan",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.CA_Yukon,
					Code = "YT",
					Description = "Yukon",
					Country = country,
					CountryId = country.CountryId
				}

			);

			//FRA
			country = context.Countries.Where(x => x.Code == "FR").FirstOrDefault();
			// France gets a single entry, Bouches-du-Rhône with Code "BD", so this method seeds
			// only that one state for the country coded "FR". Reassigning country just above does
			// not change the Canadian State objects already built. Each initializer copied the
			// reference when its object was created, so those objects keep the Canadian country.
			// From here on, only the new French instance uses the value returned by this lookup.
			context.States.AddOrUpdate(c => c.StateId,

				//FRA
				new State {
					StateId = StateIds.FR_Bouches_du_Rhône,
					Code = "BD",
					Description = "Bouches-du-Rhône",
					Country = country,
					CountryId = country.CountryId
				}

			);

			//BE
			country = context.Countries.Where(x => x.Code == "BE").FirstOrDefault();
			// Ten Belgian provinces, each with its own StateIds member. "LX" here is the province
			// Luxembourg, not a country row, and it lives only in the States table. The codes "WV"
			// and "NA" reappear in the US and Mexican blocks for different states. Those blocks
			// use different StateIds, so the upsert treats them as separate rows and never merges
			// them. Any code that picks a state by Code needs the CountryId as well to get a
			// single match.
			context.States.AddOrUpdate(c => c.StateId,

				//BE
				new State {
					StateId = StateIds.BE_Antwerp,
					Code = "AN",
					Description = "Antwerp",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BE_East_Flanders,
					Code = "OV",
					Description = "East Flanders",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BE_Flemish_Brabant,
					Code = "VB",
					Description = "Flemish Brabant",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BE_Limburg,
					Code = "LI",
					Description = "Limburg",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BE_West_Flanders,
					Code = "WV",
					Description = "West Flanders",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BE_Hainaut,
					Code = "HT",
					Description = "Hainaut",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BE_Liège,
					Code = "LG",
					Description = "Liège",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BE_Luxembourg,
					Code = "LX",
					Description = "Luxembourg",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BE_Namur,
					Code = "NA",
					Description = "Namur",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BE_Walloon_Brabant,
					Code = "BW",
					Description = "Walloon Brabant",
					Country = country,
					CountryId = country.CountryId
				}

			);

			//MX
			country = context.Countries.Where(x => x.Code == "MX").FirstOrDefault();
			// Thirty-two Mexican entries in one call, none of them preceded by a comment marker.
			// The code "DF" for Distrito Federal is also used for the Brazilian Distrito Federal
			// further down, under a different country and StateId. StateIds.MX_Mexico is a state
			// named Mexico, held in the States table. It is separate from the Country row found by
			// code "MX", which it merely points to through CountryId. Adding a state here means
			// adding a new StateIds member and a new initializer in this call.
			context.States.AddOrUpdate(c => c.StateId,
				new State {
					StateId = StateIds.MX_Aguascalientes,
					Code = "AG",
					Description = "Aguascalientes",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Baja_California,
					Code = "BJ",
					Description = "Baja California",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Baja_California_Sur,
					Code = "BS",
					Description = "Baja California Sur",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Campeche,
					Code = "CM",
					Description = "Campeche",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Chiapas,
					Code = "CP",
					Description = "Chiapas",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Chihuahua,
					Code = "CH",
					Description = "Chihuahua",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Coahuila,
					Code = "CU",
					Description = "Coahuila",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Colima,
					Code = "CL",
					Description = "Colima",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Distrito_Federal,
					Code = "DF",
					Description = "Distrito Federal",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Durango,
					Code = "DU",
					Description = "Durango",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Guanajuato,
					Code = "GT",
					Description = "Guanajuato",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Guerrero,
					Code = "GR",
					Description = "Guerrero",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Hidalgo,
					Code = "HG",
					Description = "Hidalgo",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Jalisco,
					Code = "JA",
					Description = "Jalisco",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Mexico,
					Code = "EM",
					Description = "Mexico",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Michoacan,
					Code = "MC",
					Description = "Michoacan",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Morelos,
					Code = "MR",
					Description = "Morelos",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Nayarit,
					Code = "NA",
					Description = "Nayarit",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Nuevo_Leon,
					Code = "NL",
					Description = "Nuevo Leon",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Oaxaca,
					Code = "OA",
					Description = "Oaxaca",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Puebla,
					Code = "PU",
					Description = "Puebla",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Queretaro,
					Code = "QE",
					Description = "Queretaro",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Quintana_Roo,
					Code = "QR",
					Description = "Quintana Roo",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_San_Luis_Potosi,
					Code = "SL",
					Description = "San Luis Potosi",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Sinaloa,
					Code = "SI",
					Description = "Sinaloa",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Sonora,
					Code = "SO",
					Description = "Sonora",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Tabasco,
					Code = "TB",
					Description = "Tabasco",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Tamaulipas,
					Code = "TM",
					Description = "Tamaulipas",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Tlaxcala,
					Code = "TL",
					Description = "Tlaxcala",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Veracruz,
					Code = "VE",
					Description = "Veracruz",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Yucatan,
					Code = "YU",
					Description = "Yucatan",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.MX_Zacatecas,
					Code = "ZA",
					Description = "Zacatecas",
					Country = country,
					CountryId = country.CountryId
				}
			);

			//NZ
			country = context.Countries.Where(x => x.Code == "NZ").FirstOrDefault();
			// StateIds.NZ_Auckland below is the identifier for Auckland. It is unrelated to the country
			// code "AU" used for the first block.
			context.States.AddOrUpdate(c => c.StateId,

				//NZ
				new State {
					StateId = StateIds.NZ_Canterbury,
					Code = "CN",
					Description = "Canterbury",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.NZ_Auckland,
					Code = "AU",
					Description = "Auckland",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.NZ_Bay_of_Plenty,
					Code = "BP",
					Description = "Bay of Plenty",
					Country = country,
					CountryId = country.CountryId
				}
			);

			//US
			country = context.Countries.Where(x => x.Code == "US").FirstOrDefault();
			// The US block holds 54 entries, listed in order of their two-letter Code rather than
			// their Description. The order does not matter to AddOrUpdate, because each entity is
			// matched on its own StateId. Besides the states, it includes District Of Columbia,
			// Puerto Rico and two military address codes, "AP" and "AE", all linked to the country
			// coded "US". Unlike the other blocks, these StateIds members carry no country prefix.
			// Codes such as "AL", "PA", "PR", "MA", "MT", "MS" and "SC" also appear in the
			// Brazilian block.
			context.States.AddOrUpdate(c => c.StateId,
				new State {
					StateId = StateIds.Alaska,
					Code = "AK",
					Description = "Alaska",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Alabama,
					Code = "AL",
					Description = "Alabama",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Arkansas,
					Code = "AR",
					Description = "Arkansas",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Arizona,
					Code = "AZ",
					Description = "Arizona",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.California,
					Code = "CA",
					Description = "California",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Colorado,
					Code = "CO",
					Description = "Colorado",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Connecticut,
					Code = "CT",
					Description = "Connecticut",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.District_Of_Columbia,
					Code = "DC",
					Description = "District Of Columbia",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Delaware,
					Code = "DE",
					Description = "Delaware",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Florida,
					Code = "FL",
					Description = "Florida",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Georgia,
					Code = "GA",
					Description = "Georgia",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Hawaii,
					Code = "HI",
					Description = "Hawaii",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Iowa,
					Code = "IA",
					Description = "Iowa",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Idaho,
					Code = "ID",
					Description = "Idaho",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Illinois,
					Code = "IL",
					Description = "Illinois",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Indiana,
					Code = "IN",
					Description = "Indiana",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Kansas,
					Code = "KS",
					Description = "Kansas",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Kentucky,
					Code = "KY",
					Description = "Kentucky",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Louisiana,
					Code = "LA",
					Description = "Louisiana",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Massachusetts,
					Code = "MA",
					Description = "Massachusetts",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Maryland,
					Code = "MD",
					Description = "Maryland",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Maine,
					Code = "ME",
					Description = "Maine",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Michigan,
					Code = "MI",
					Description = "Michigan",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Minnesota,
					Code = "MN",
					Description = "Minnesota",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Missouri,
					Code = "MO",
					Description = "Missouri",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Mississippi,
					Code = "MS",
					Description = "Mississippi",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Montana,
					Code = "MT",
					Description = "Montana",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.North_Carolina,
					Code = "NC",
					Description = "North Carolina",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.North_Dakota,
					Code = "ND",
					Description = "North Dakota",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Nebraska,
					Code = "NE",
					Description = "Nebraska",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.New_Hampshire,
					Code = "NH",
					Description = "New Hampshire",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.New_Jersey,
					Code = "NJ",
					Description = "New Jersey",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.New_Mexico,
					Code = "NM",
					Description = "New Mexico",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Nevada,
					Code = "NV",
					Description = "Nevada",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.New_York,
					Code = "NY",
					Description = "New York",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Ohio,
					Code = "OH",
					Description = "Ohio",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Oklahoma,
					Code = "OK",
					Description = "Oklahoma",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Oregon,
					Code = "OR",
					Description = "Oregon",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Pennsylvania,
					Code = "PA",
					Description = "Pennsylvania",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Puerto_Rico,
					Code = "PR",
					Description = "Puerto Rico",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Rhode_Island,
					Code = "RI",
					Description = "Rhode Island",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.South_Carolina,
					Code = "SC",
					Description = "South Carolina",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.South_Dakota,
					Code = "SD",
					Description = "South Dakota",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Tennessee,
					Code = "TN",
					Description = "Tennessee",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Texas,
					Code = "TX",
					Description = "Texas",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Utah,
					Code = "UT",
					Description = "Utah",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Virginia,
					Code = "VA",
					Description = "Virginia",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Vermont,
					Code = "VT",
					Description = "Vermont",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Washington,
					Code = "WA",
					Description = "Washington",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Wisconsin,
					Code = "WI",
					Description = "Wisconsin",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.West_Virginia,
					Code = "WV",
					Description = "West Virginia",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.Wyoming,
					Code = "WY",
					Description = "Wyoming",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.APO___military_address,
					Code = "AP",
					Description = "APO - military address",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.AEO___Military_ship_board_address,
					Code = "AE",
					Description = "AEO - Military ship board address",
					Country = country,
					CountryId = country.CountryId
				}
			);

			//VI
			country = context.Countries.Where(x => x.Code == "VI").FirstOrDefault();
			// The country with Code "VI" gets one entry, Saint Thomas, with state Code "ST". The
			// two-letter country code is compared against the Countries table only. It does not
			// clash with the Victoria state Code "VI" in the first block, which lives in the
			// States table. If "VI" is missing from Countries, the lookup returns null, and this
			// block throws before its one State is built.
			context.States.AddOrUpdate(c => c.StateId,

				//USVI
				new State {
					StateId = StateIds.VI_Saint_Thomas,
					Code = "ST",
					Description = "Saint Thomas",
					Country = country,
					CountryId = country.CountryId
				}

			);

			//XX
			country = context.Countries.Where(x => x.Code == "XX").FirstOrDefault();
			// The country coded "XX" gets a single state whose Code is also "XX" and whose
			// Description is "Unknown". This gives addresses a State row to point at under a
			// country with the same code. It follows the same rule as the other blocks. The "XX"
			// Country row must already exist, or country is null and country.CountryId throws
			// before this entry is staged.
			context.States.AddOrUpdate(c => c.StateId,

				new State {
					StateId = StateIds.XX_Unknown,
					Code = "XX",
					Description = "Unknown",
					Country = country,
					CountryId = country.CountryId
				}
			);

			// This lookup passes the predicate straight to FirstOrDefault instead of chaining
			// Where first, which yields the same single row or null. The code literal is lowercase
			// "br" while the others are uppercase. The comparison is translated to SQL and runs in
			// the database, so whether it matches a stored "BR" depends on how the database
			// compares strings in that column. If no row matches, country is null, and the Acre
			// initializer throws when it reads country.CountryId.
			country = context.Countries.FirstOrDefault(c => c.Code == "br");
			// Twenty-seven Brazilian entries, upserted on StateId as above; only the lambda's
			// parameter name differs. Several Descriptions carry accents that their StateIds names
			// leave out, as with StateIds.BR_Ceara for "Ceará" and StateIds.BR_Goias for "Goiás".
			// Matching never compares names or descriptions, so those differences have no effect
			// on the upsert. This is the last block, so every earlier country's states are already
			// staged by the time it runs.
			context.States.AddOrUpdate(s => s.StateId,

				new State {
					StateId = StateIds.BR_Acre,
					Code = "AC",
					Description = "Acre",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Alagoas,
					Code = "AL",
					Description = "Alagoas",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Amapá,
					Code = "AP",
					Description = "Amapá",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Amazonas,
					Code = "AM",
					Description = "Amazonas",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Bahia,
					Code = "BA",
					Description = "Bahia",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Ceara,
					Code = "CE",
					Description = "Ceará",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Distrito_Federal,
					Code = "DF",
					Description = "Distrito Federal",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Espírito_Santo,
					Code = "ES",
					Description = "Espírito Santo",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Goias,
					Code = "GO",
					Description = "Goiás",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Maranhao,
					Code = "MA",
					Description = "Maranhão",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Mato_Grosso,
					Code = "MT",
					Description = "Mato Grosso",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Mato_Grosso_do_Sul,
					Code = "MS",
					Description = "Mato Grosso do Sul",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Minas_Gerais,
					Code = "MG",
					Description = "Minas Gerais",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Para,
					Code = "PA",
					Description = "Pará",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Paraiba,
					Code = "PB",
					Description = "Paraíba",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Parana,
					Code = "PR",
					Description = "Paraná",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Pernambuco,
					Code = "PE",
					Description = "Pernambuco",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Piaui,
					Code = "PI",
					Description = "Piaui",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Rio_de_Janeiro,
					Code = "RJ",
					Description = "Rio de Janeiro",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Rio_Grande_do_Norte,
					Code = "RN",
					Description = "Rio Grande do Norte",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Rio_Grande_do_Sul,
					Code = "RS",
					Description = "Rio Grande do Sul",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Rondonia,
					Code = "RO",
					Description = "Rondônia",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Roraima,
					Code = "RR",
					Description = "Roraima",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Santa_Catarina,
					Code = "SC",
					Description = "Santa Catarina",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Sao_Paulo,
					Code = "SP",
					Description = "São Paulo",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Sergipe,
					Code = "SE",
					Description = "Sergipe",
					Country = country,
					CountryId = country.CountryId
				},

				new State {
					StateId = StateIds.BR_Tocantins,
					Code = "TO",
					Description = "Tocantins",
					Country = country,
					CountryId = country.CountryId
				}
			);
		}	// SeedStates

	}	// class SecretarySystemConfiguration
}	// namespace

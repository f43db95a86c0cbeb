/*
 * Lists the terms of the UO unit vocabulary as one int-backed enum. Each member carries its term
 * text through CvName and its links to other terms through Relationship attributes. Values are
 * assigned implicitly from 0 upward, with two explicit jumps. Each "is_a" link under the "UO"
 * prefix names its parent by that value: METER's is_a 45 is the value of BASE_UNIT. So the whole
 * hierarchy depends on declaration order. Inserting, removing or reordering a member shifts every
 * later value, and every link that names those values then points at a different member.
 */
namespace ControlledVocabulary
{
	/// <summary>
	/// The first argument, "UO", is the prefix that every is_a relationship below also names. The
	/// numbers in those relationships match this enum's own implicit values. The members carry no
	/// vocabulary-level details of their own; only this type-level attribute does.
	/// </summary>
	[Vocabulary("UO", null, null, null, "UO:0000000")]
	public enum Unit
	{
		/// <summary>
		/// Value 0 and the root of the hierarchy. It carries no relationship. Every top-level
		/// category, from LENGTH_UNIT to TURBIDITY_UNIT, points here with is_a 0.
		/// </summary>
		[CvName("unit")]
		UNIT,
		/// <summary>
		/// Value 1. CENTIMETER through PICOMETER, CENTIMORGAN and CENTIRAY name it with is_a 1. The
		/// base unit METER does not.
		/// </summary>
		[CvName("length unit")]
		[Relationship("is_unit_of", "PATO", 1708)]
		[Relationship("is_a", "UO", 0)]
		LENGTH_UNIT,
		/// <summary>
		/// Value 2. It is the parent of GRAM and the smaller masses, and also of MOLAR_MASS_UNIT,
		/// DALTON and KILODALTON. It carries two is_unit_of attributes, so Relationship must allow
		/// more than one use on a single member, or this declaration would not compile.
		/// </summary>
		[CvName("mass unit")]
		[Relationship("is_unit_of", "PATO", 125)]
		[Relationship("is_unit_of", "PATO", 128)]
		[Relationship("is_a", "UO", 0)]
		MASS_UNIT,
		/// <summary>
		/// Value 3. Every member whose is_a is 3 points here, MILLISECOND through CENTURY and
		/// HALF_LIFE among them. NANOSECOND sits at 150, after an explicit jump, but still points
		/// back to 3.
		/// </summary>
		[CvName("time unit")]
		[Relationship("is_unit_of", "PATO", 165)]
		[Relationship("is_unit_of", "PATO", 1309)]
		[Relationship("is_a", "UO", 0)]
		TIME_UNIT,
		/// <summary>
		/// Value 4, the parent of MILLIAMPERE and MICROAMPERE. Unlike most categories around it, it
		/// carries no is_unit_of link.
		/// </summary>
		[CvName("electric current unit")]
		[Relationship("is_a", "UO", 0)]
		ELECTRIC_CURRENT_UNIT,
		/// <summary>
		/// Value 5. DEGREE_CELSIUS and, far below, DEGREE_FAHRENHEIT point here. KELVIN points to
		/// BASE_UNIT instead.
		/// </summary>
		[CvName("temperature unit")]
		[Relationship("is_unit_of", "PATO", 146)]
		[Relationship("is_a", "UO", 0)]
		TEMPERATURE_UNIT,
		/// <summary>
		/// Value 6, the parent of MICROMOLE through ATTOMOLE, which hold values 39 to 44.
		/// </summary>
		[CvName("substance unit")]
		[Relationship("is_a", "UO", 0)]
		SUBSTANCE_UNIT,
		/// <summary>
		/// Value 7. Its parent, 157, is LIGHT_UNIT, which is declared much further down. A link may
		/// point forward, so this target stays right only while the count of members in between and
		/// the explicit jumps at 127 and 150 stay unchanged.
		/// </summary>
		[CvName("luminous intensity unit")]
		[Relationship("is_a", "UO", 157)]
		LUMINOUS_INTENSITY_UNIT,
		/// <summary>
		/// The seven base units, METER through CANDELA, take values 8 to 14. Each points to 45,
		/// BASE_UNIT, rather than to its own category, so in this table METER is not a child of
		/// LENGTH_UNIT.
		/// </summary>
		[CvName("meter")]
		[Relationship("is_a", "UO", 45)]
		METER,
		[CvName("kilogram")]
		[Relationship("is_a", "UO", 45)]
		KILOGRAM,
		[CvName("second")]
		[Relationship("is_a", "UO", 45)]
		SECOND,
		[CvName("ampere")]
		[Relationship("is_a", "UO", 45)]
		AMPERE,
		[CvName("kelvin")]
		[Relationship("is_a", "UO", 45)]
		KELVIN,
		[CvName("mole")]
		[Relationship("is_a", "UO", 45)]
		MOLE,
		[CvName("candela")]
		[Relationship("is_a", "UO", 45)]
		CANDELA,
		/// <summary>
		/// Values 15 to 20. These metric lengths name LENGTH_UNIT (1) directly, not METER (8).
		/// </summary>
		[CvName("centimeter")]
		[Relationship("is_a", "UO", 1)]
		CENTIMETER,
		[CvName("millimeter")]
		[Relationship("is_a", "UO", 1)]
		MILLIMETER,
		[CvName("micrometer")]
		[Relationship("is_a", "UO", 1)]
		MICROMETER,
		[CvName("nanometer")]
		[Relationship("is_a", "UO", 1)]
		NANOMETER,
		[CvName("angstrom")]
		[Relationship("is_a", "UO", 1)]
		ANGSTROM,
		[CvName("picometer")]
		[Relationship("is_a", "UO", 1)]
		PICOMETER,
		/// <summary>
		/// Values 21 to 26, all children of MASS_UNIT (2).
		/// </summary>
		[CvName("gram")]
		[Relationship("is_a", "UO", 2)]
		GRAM,
		[CvName("milligram")]
		[Relationship("is_a", "UO", 2)]
		MILLIGRAM,
		[CvName("microgram")]
		[Relationship("is_a", "UO", 2)]
		MICROGRAM,
		[CvName("nanogram")]
		[Relationship("is_a", "UO", 2)]
		NANOGRAM,
		[CvName("picogram")]
		[Relationship("is_a", "UO", 2)]
		PICOGRAM,
		[CvName("femtogram")]
		[Relationship("is_a", "UO", 2)]
		FEMTOGRAM,
		/// <summary>
		/// Value 27. It sits between the masses and the times, which is why MILLISECOND starts at
		/// 28. Moving it would renumber everything after it.
		/// </summary>
		[CvName("degree Celsius")]
		[Relationship("is_a", "UO", 5)]
		DEGREE_CELSIUS,
		/// <summary>
		/// MILLISECOND through YEAR take values 28 to 36, all under TIME_UNIT (3).
		/// </summary>
		[CvName("millisecond")]
		[Relationship("is_a", "UO", 3)]
		MILLISECOND,
		[CvName("microsecond")]
		[Relationship("is_a", "UO", 3)]
		MICROSECOND,
		[CvName("picosecond")]
		[Relationship("is_a", "UO", 3)]
		PICOSECOND,
		[CvName("minute")]
		[Relationship("is_a", "UO", 3)]
		MINUTE,
		[CvName("hour")]
		[Relationship("is_a", "UO", 3)]
		HOUR,
		[CvName("day")]
		[Relationship("is_a", "UO", 3)]
		DAY,
		[CvName("week")]
		[Relationship("is_a", "UO", 3)]
		WEEK,
		[CvName("month")]
		[Relationship("is_a", "UO", 3)]
		MONTH,
		[CvName("year")]
		[Relationship("is_a", "UO", 3)]
		YEAR,
		/// <summary>
		/// Values 37 and 38, both under ELECTRIC_CURRENT_UNIT (4).
		/// </summary>
		[CvName("milliampere")]
		[Relationship("is_a", "UO", 4)]
		MILLIAMPERE,
		[CvName("microampere")]
		[Relationship("is_a", "UO", 4)]
		MICROAMPERE,
		/// <summary>
		/// Values 39 to 44, under SUBSTANCE_UNIT (6).
		/// </summary>
		[CvName("micromole")]
		[Relationship("is_a", "UO", 6)]
		MICROMOLE,
		[CvName("millimole")]
		[Relationship("is_a", "UO", 6)]
		MILLIMOLE,
		[CvName("nanomole")]
		[Relationship("is_a", "UO", 6)]
		NANOMOLE,
		[CvName("picomole")]
		[Relationship("is_a", "UO", 6)]
		PICOMOLE,
		[CvName("femtomole")]
		[Relationship("is_a", "UO", 6)]
		FEMTOMOLE,
		[CvName("attomole")]
		[Relationship("is_a", "UO", 6)]
		ATTOMOLE,
		/// <summary>
		/// Value 45, the target of the seven base units declared above it. A parent need not come
		/// before its children.
		/// </summary>
		[CvName("base unit")]
		[Relationship("is_a", "UO", 0)]
		BASE_UNIT,
		/// <summary>
		/// Value 46. Besides UNIT, this is the only member with no relationship, so it forms a
		/// second root. YOTTA through YOCTO point to it with is_a 46.
		/// </summary>
		[CvName("prefix")]
		PREFIX,
		/// <summary>
		/// Value 47, the parent of SQUARE_METER, SQUARE_CENTIMETER, SQUARE_MILLIMETER and
		/// SQUARE_ANGSTROM.
		/// </summary>
		[CvName("area unit")]
		[Relationship("is_unit_of", "PATO", 1709)]
		[Relationship("is_a", "UO", 0)]
		AREA_UNIT,
		/// <summary>
		/// Acceleration, angular velocity and angular acceleration take values 48, 49 and 50. Their
		/// only children come much later, at 77 to 79, and those children are declared in parent
		/// order 48, 50, 49.
		/// </summary>
		[CvName("acceleration unit")]
		[Relationship("is_unit_of", "PATO", 1028)]
		[Relationship("is_a", "UO", 0)]
		ACCELERATION_UNIT,
		[CvName("angular velocity unit")]
		[Relationship("is_unit_of", "PATO", 1413)]
		[Relationship("is_a", "UO", 0)]
		ANGULAR_VELOCITY_UNIT,
		[CvName("angular acceleration unit")]
		[Relationship("is_unit_of", "PATO", 1350)]
		[Relationship("is_a", "UO", 0)]
		ANGULAR_ACCELERATION_UNIT,
		/// <summary>
		/// Value 51. The molarity, molality and normality groups hang from it, as do the per-volume
		/// and per-container units, cell and catalytic concentration, and the dose and dosage
		/// units.
		/// </summary>
		[CvName("concentration unit")]
		[Relationship("is_unit_of", "PATO", 33)]
		[Relationship("is_a", "UO", 0)]
		CONCENTRATION_UNIT,
		/// <summary>
		/// Value 52, itself a child of DENSITY_UNIT (182), which is declared later. Many
		/// mass-per-volume units point to 52, from KILOGRAM_PER_CUBIC_METER to MICROGRAM_PER_LITER.
		/// </summary>
		[CvName("mass density unit")]
		[Relationship("is_unit_of", "PATO", 1353)]
		[Relationship("is_a", "UO", 182)]
		MASS_DENSITY_UNIT,
		/// <summary>
		/// Value 53, a child of LIGHT_UNIT (157). Its only child is CANDELA_PER_SQUARE_METER at 85.
		/// </summary>
		[CvName("luminance unit")]
		[Relationship("is_unit_of", "PATO", 1718)]
		[Relationship("is_a", "UO", 157)]
		LUMINANCE_UNIT,
		/// <summary>
		/// Value 54, under DENSITY_UNIT (182). Its children are KILOGRAM_PER_SQUARE_METER,
		/// KILOGRAM_PER_HECTARE and TON_PER_HECTARE.
		/// </summary>
		[CvName("area density unit")]
		[Relationship("is_unit_of", "PATO", 1351)]
		[Relationship("is_a", "UO", 182)]
		AREA_DENSITY_UNIT,
		/// <summary>
		/// Value 55. Its parent is MASS_UNIT (2), not CONCENTRATION_UNIT. KILOGRAM_PER_MOLE and
		/// GRAM_PER_MOLE point to 55.
		/// </summary>
		[CvName("molar mass unit")]
		[Relationship("is_unit_of", "PATO", 1681)]
		[Relationship("is_a", "UO", 2)]
		MOLAR_MASS_UNIT,
		/// <summary>
		/// Value 56, a child of VOLUME_UNIT (95), which is declared later in the list.
		/// </summary>
		[CvName("molar volume unit")]
		[Relationship("is_unit_of", "PATO", 1680)]
		[Relationship("is_a", "UO", 95)]
		MOLAR_VOLUME_UNIT,
		/// <summary>
		/// Value 57. Like MASS_UNIT, it carries two is_unit_of links along with its is_a link.
		/// </summary>
		[CvName("momentum unit")]
		[Relationship("is_unit_of", "PATO", 1022)]
		[Relationship("is_unit_of", "PATO", 1023)]
		[Relationship("is_a", "UO", 0)]
		MOMENTUM_UNIT,
		/// <summary>
		/// Value 58, under FREQUENCY_UNIT (105). TURNS_PER_SECOND is its only child.
		/// </summary>
		[CvName("rotational frequency unit")]
		[Relationship("is_a", "UO", 105)]
		ROTATIONAL_FREQUENCY_UNIT,
		/// <summary>
		/// Value 59, under VOLUME_UNIT (95). CUBIC_METER_PER_KILOGRAM and the three per-kilogram
		/// volumes at 197 to 199 point here.
		/// </summary>
		[CvName("specific volume unit")]
		[Relationship("is_a", "UO", 95)]
		SPECIFIC_VOLUME_UNIT,
		/// <summary>
		/// Value 60. The member name swaps the slash for an underscore. The CvName text is the only
		/// place the exact term wording is kept, as with "ug/disk" and "activity (of a
		/// radionuclide) unit" further down.
		/// </summary>
		[CvName("speed/velocity unit")]
		[Relationship("is_unit_of", "PATO", 8)]
		[Relationship("is_a", "UO", 0)]
		SPEED_VELOCITY_UNIT,
		/// <summary>
		/// Value 61, the parent of MOLAR through PICOMOLAR (62 to 66) and of FEMTOMOLAR (73).
		/// </summary>
		[CvName("unit of molarity")]
		[Relationship("is_a", "UO", 51)]
		UNIT_OF_MOLARITY,
		[CvName("molar")]
		[Relationship("is_a", "UO", 61)]
		MOLAR,
		[CvName("millimolar")]
		[Relationship("is_a", "UO", 61)]
		MILLIMOLAR,
		[CvName("micromolar")]
		[Relationship("is_a", "UO", 61)]
		MICROMOLAR,
		[CvName("nanomolar")]
		[Relationship("is_a", "UO", 61)]
		NANOMOLAR,
		[CvName("picomolar")]
		[Relationship("is_a", "UO", 61)]
		PICOMOLAR,
		/// <summary>
		/// Value 67, the parent of MOLAL through PICOMOLAL (68 to 72).
		/// </summary>
		[CvName("unit of molality")]
		[Relationship("is_a", "UO", 51)]
		UNIT_OF_MOLALITY,
		[CvName("molal")]
		[Relationship("is_a", "UO", 67)]
		MOLAL,
		[CvName("millimolal")]
		[Relationship("is_a", "UO", 67)]
		MILLIMOLAL,
		[CvName("micromolal")]
		[Relationship("is_a", "UO", 67)]
		MICROMOLAL,
		[CvName("nanomolal")]
		[Relationship("is_a", "UO", 67)]
		NANOMOLAL,
		[CvName("picomolal")]
		[Relationship("is_a", "UO", 67)]
		PICOMOLAL,
		/// <summary>
		/// Value 73. It comes after the molal group yet points to 61, UNIT_OF_MOLARITY. Siblings
		/// need not be declared together.
		/// </summary>
		[CvName("femtomolar")]
		[Relationship("is_a", "UO", 61)]
		FEMTOMOLAR,
		/// <summary>
		/// Value 74, whose only child is NORMAL at 75.
		/// </summary>
		[CvName("unit of normality")]
		[Relationship("is_a", "UO", 51)]
		UNIT_OF_NORMALITY,
		[CvName("normal")]
		[Relationship("is_a", "UO", 74)]
		NORMAL,
		/// <summary>
		/// Value 76. Its parent, 191, is FRACTION, declared much later.
		/// </summary>
		[CvName("mole fraction")]
		[Relationship("is_a", "UO", 191)]
		MOLE_FRACTION,
		[CvName("meter per second per second")]
		[Relationship("is_a", "UO", 48)]
		METER_PER_SECOND_PER_SECOND,
		[CvName("radian per second per second")]
		[Relationship("is_a", "UO", 50)]
		RADIAN_PER_SECOND_PER_SECOND,
		[CvName("radian per second")]
		[Relationship("is_a", "UO", 49)]
		RADIAN_PER_SECOND,
		/// <summary>
		/// SQUARE_METER starts at 80. Counting on one by one gives the values that later links rely
		/// on, such as METER_PER_SECOND at 94 and VOLUME_UNIT at 95.
		/// </summary>
		[CvName("square meter")]
		[Relationship("is_a", "UO", 47)]
		SQUARE_METER,
		[CvName("square centimeter")]
		[Relationship("is_a", "UO", 47)]
		SQUARE_CENTIMETER,
		[CvName("square millimeter")]
		[Relationship("is_a", "UO", 47)]
		SQUARE_MILLIMETER,
		[CvName("kilogram per cubic meter")]
		[Relationship("is_a", "UO", 52)]
		KILOGRAM_PER_CUBIC_METER,
		[CvName("gram per cubic centimeter")]
		[Relationship("is_a", "UO", 52)]
		GRAM_PER_CUBIC_CENTIMETER,
		[CvName("candela per square meter")]
		[Relationship("is_a", "UO", 53)]
		CANDELA_PER_SQUARE_METER,
		[CvName("kilogram per square meter")]
		[Relationship("is_a", "UO", 54)]
		KILOGRAM_PER_SQUARE_METER,
		[CvName("kilogram per mole")]
		[Relationship("is_a", "UO", 55)]
		KILOGRAM_PER_MOLE,
		[CvName("gram per mole")]
		[Relationship("is_a", "UO", 55)]
		GRAM_PER_MOLE,
		[CvName("cubic meter per mole")]
		[Relationship("is_a", "UO", 56)]
		CUBIC_METER_PER_MOLE,
		[CvName("cubic centimeter per mole")]
		[Relationship("is_a", "UO", 56)]
		CUBIC_CENTIMETER_PER_MOLE,
		[CvName("kilogram meter per second")]
		[Relationship("is_a", "UO", 57)]
		KILOGRAM_METER_PER_SECOND,
		[CvName("turns per second")]
		[Relationship("is_a", "UO", 58)]
		TURNS_PER_SECOND,
		[CvName("cubic meter per kilogram")]
		[Relationship("is_a", "UO", 59)]
		CUBIC_METER_PER_KILOGRAM,
		[CvName("meter per second")]
		[Relationship("is_a", "UO", 60)]
		METER_PER_SECOND,
		/// <summary>
		/// Value 95. It is the parent of the volumes that follow it, of MOLAR_VOLUME_UNIT and
		/// SPECIFIC_VOLUME_UNIT declared before it, and of DECILITER at 209.
		/// </summary>
		[CvName("volume unit")]
		[Relationship("is_unit_of", "PATO", 1710)]
		[Relationship("is_a", "UO", 0)]
		VOLUME_UNIT,
		[CvName("cubic meter")]
		[Relationship("is_a", "UO", 95)]
		CUBIC_METER,
		[CvName("cubic centimeter")]
		[Relationship("is_a", "UO", 95)]
		CUBIC_CENTIMETER,
		[CvName("milliliter")]
		[Relationship("is_a", "UO", 95)]
		MILLILITER,
		[CvName("liter")]
		[Relationship("is_a", "UO", 95)]
		LITER,
		[CvName("cubic decimeter")]
		[Relationship("is_a", "UO", 95)]
		CUBIC_DECIMETER,
		[CvName("microliter")]
		[Relationship("is_a", "UO", 95)]
		MICROLITER,
		[CvName("nanoliter")]
		[Relationship("is_a", "UO", 95)]
		NANOLITER,
		[CvName("picoliter")]
		[Relationship("is_a", "UO", 95)]
		PICOLITER,
		[CvName("femtoliter")]
		[Relationship("is_a", "UO", 95)]
		FEMTOLITER,
		/// <summary>
		/// Value 105. HERTZ, at 106, is a concrete unit that is also a parent: MEGAHERTZ points to
		/// 106.
		/// </summary>
		[CvName("frequency unit")]
		[Relationship("is_unit_of", "PATO", 44)]
		[Relationship("is_a", "UO", 0)]
		FREQUENCY_UNIT,
		[CvName("hertz")]
		[Relationship("is_a", "UO", 105)]
		HERTZ,
		/// <summary>
		/// Force takes 107 and pressure takes 109. PASCAL and, much later, MILLIMETRES_OF_MERCURY
		/// both point to 109.
		/// </summary>
		[CvName("force unit")]
		[Relationship("is_unit_of", "PATO", 1035)]
		[Relationship("is_a", "UO", 0)]
		FORCE_UNIT,
		[CvName("newton")]
		[Relationship("is_a", "UO", 107)]
		NEWTON,
		[CvName("pressure unit")]
		[Relationship("is_unit_of", "PATO", 1025)]
		[Relationship("is_a", "UO", 0)]
		PRESSURE_UNIT,
		[CvName("pascal")]
		[Relationship("is_a", "UO", 109)]
		PASCAL,
		/// <summary>
		/// Value 111. JOULE, WATT_HOUR, KILOWATT_HOUR and ELECTRONVOLT point here. It carries two
		/// is_unit_of links.
		/// </summary>
		[CvName("energy unit")]
		[Relationship("is_unit_of", "PATO", 1021)]
		[Relationship("is_unit_of", "PATO", 1026)]
		[Relationship("is_a", "UO", 0)]
		ENERGY_UNIT,
		[CvName("joule")]
		[Relationship("is_a", "UO", 111)]
		JOULE,
		[CvName("power unit")]
		[Relationship("is_unit_of", "PATO", 1024)]
		[Relationship("is_a", "UO", 0)]
		POWER_UNIT,
		[CvName("watt")]
		[Relationship("is_a", "UO", 113)]
		WATT,
		/// <summary>
		/// Value 115, under LIGHT_UNIT (157). LUX and FOOT_CANDLE point to 115.
		/// </summary>
		[CvName("illuminance unit")]
		[Relationship("is_a", "UO", 157)]
		ILLUMINANCE_UNIT,
		[CvName("lux")]
		[Relationship("is_a", "UO", 115)]
		LUX,
		[CvName("luminous flux unit")]
		[Relationship("is_unit_of", "PATO", 1296)]
		[Relationship("is_a", "UO", 157)]
		LUMINOUS_FLUX_UNIT,
		[CvName("lumen")]
		[Relationship("is_a", "UO", 117)]
		LUMEN,
		/// <summary>
		/// Value 119. KATAL and ENZYME_UNIT are its children.
		/// </summary>
		[CvName("catalytic activity unit")]
		[Relationship("is_unit_of", "PATO", 1414)]
		[Relationship("is_a", "UO", 0)]
		CATALYTIC_ACTIVITY_UNIT,
		[CvName("katal")]
		[Relationship("is_a", "UO", 119)]
		KATAL,
		/// <summary>
		/// Value 121, with two subcategories: plane angle (122), which holds RADIAN and DEGREE, and
		/// solid angle (124), which holds STERADIAN.
		/// </summary>
		[CvName("angle unit")]
		[Relationship("is_unit_of", "PATO", 133)]
		[Relationship("is_a", "UO", 0)]
		ANGLE_UNIT,
		[CvName("plane angle unit")]
		[Relationship("is_a", "UO", 121)]
		PLANE_ANGLE_UNIT,
		[CvName("radian")]
		[Relationship("is_a", "UO", 122)]
		RADIAN,
		[CvName("solid angle unit")]
		[Relationship("is_a", "UO", 121)]
		SOLID_ANGLE_UNIT,
		[CvName("steradian")]
		[Relationship("is_a", "UO", 124)]
		STERADIAN,
		/// <summary>
		/// This value is set explicitly. Counting on from STERADIAN at 125 would give 126, so 126
		/// is unused. Without this assignment ACTIVITY_OF_A_RADIONUCLIDE_UNIT would be 127, and the
		/// 128 that BECQUEREL names would become ABSORBED_DOSE_UNIT's value.
		/// </summary>
		[CvName("radiation unit")]
		[Relationship("is_a", "UO", 0)]
		RADIATION_UNIT = 127,
		/// <summary>
		/// Value 128, the parent of BECQUEREL, CURIE, the millicurie and microcurie, the per-minute
		/// counts, and DISINTEGRATIONS_PER_SECOND at 216.
		/// </summary>
		[CvName("activity (of a radionuclide) unit")]
		[Relationship("is_unit_of", "PATO", 1740)]
		[Relationship("is_a", "UO", 127)]
		ACTIVITY_OF_A_RADIONUCLIDE_UNIT,
		/// <summary>
		/// Absorbed dose is 129, holding the gray and rad units. Dose equivalent follows at 130,
		/// holding the sieverts and ROENTGEN_EQUIVALENT_MAN. Exposure is 131, holding ROENTGEN.
		/// </summary>
		[CvName("absorbed dose unit")]
		[Relationship("is_unit_of", "PATO", 1745)]
		[Relationship("is_a", "UO", 127)]
		ABSORBED_DOSE_UNIT,
		[CvName("dose equivalent unit")]
		[Relationship("is_unit_of", "PATO", 1746)]
		[Relationship("is_a", "UO", 127)]
		DOSE_EQUIVALENT_UNIT,
		[CvName("exposure unit")]
		[Relationship("is_unit_of", "PATO", 1744)]
		[Relationship("is_a", "UO", 127)]
		EXPOSURE_UNIT,
		[CvName("becquerel")]
		[Relationship("is_a", "UO", 128)]
		BECQUEREL,
		[CvName("curie")]
		[Relationship("is_a", "UO", 128)]
		CURIE,
		[CvName("gray")]
		[Relationship("is_a", "UO", 129)]
		GRAY,
		[CvName("rad")]
		[Relationship("is_a", "UO", 129)]
		RAD,
		[CvName("roentgen")]
		[Relationship("is_a", "UO", 131)]
		ROENTGEN,
		[CvName("sievert")]
		[Relationship("is_a", "UO", 130)]
		SIEVERT,
		[CvName("millisievert")]
		[Relationship("is_a", "UO", 130)]
		MILLISIEVERT,
		[CvName("microsievert")]
		[Relationship("is_a", "UO", 130)]
		MICROSIEVERT,
		[CvName("Roentgen equivalent man")]
		[Relationship("is_a", "UO", 130)]
		ROENTGEN_EQUIVALENT_MAN,
		[CvName("microgray")]
		[Relationship("is_a", "UO", 129)]
		MICROGRAY,
		[CvName("milligray")]
		[Relationship("is_a", "UO", 129)]
		MILLIGRAY,
		[CvName("nanogray")]
		[Relationship("is_a", "UO", 129)]
		NANOGRAY,
		[CvName("nanosievert")]
		[Relationship("is_a", "UO", 130)]
		NANOSIEVERT,
		[CvName("millicurie")]
		[Relationship("is_a", "UO", 128)]
		MILLICURIE,
		[CvName("microcurie")]
		[Relationship("is_a", "UO", 128)]
		MICROCURIE,
		[CvName("disintegrations per minute")]
		[Relationship("is_a", "UO", 128)]
		DISINTEGRATIONS_PER_MINUTE,
		[CvName("counts per minute")]
		[Relationship("is_a", "UO", 128)]
		COUNTS_PER_MINUTE,
		/// <summary>
		/// The second explicit value. COUNTS_PER_MINUTE ends at 148, so 149 is unused. From here
		/// CENTURY is 151, IRRADIANCE_UNIT 154 and LIGHT_UNIT 157, values that members both above
		/// and below depend on.
		/// </summary>
		[CvName("nanosecond")]
		[Relationship("is_a", "UO", 3)]
		NANOSECOND = 150,
		[CvName("century")]
		[Relationship("is_a", "UO", 3)]
		CENTURY,
		[CvName("half life")]
		[Relationship("is_a", "UO", 3)]
		HALF_LIFE,
		[CvName("foot candle")]
		[Relationship("is_a", "UO", 115)]
		FOOT_CANDLE,
		/// <summary>
		/// Value 154, under LIGHT_UNIT (157). The watt and einstein flux members point to it.
		/// </summary>
		[CvName("irradiance unit")]
		[Relationship("is_a", "UO", 157)]
		IRRADIANCE_UNIT,
		[CvName("watt per square meter")]
		[Relationship("is_a", "UO", 154)]
		WATT_PER_SQUARE_METER,
		[CvName("einstein per square meter per second")]
		[Relationship("is_a", "UO", 154)]
		EINSTEIN_PER_SQUARE_METER_PER_SECOND,
		/// <summary>
		/// Value 157. LUMINOUS_INTENSITY_UNIT, LUMINANCE_UNIT, ILLUMINANCE_UNIT,
		/// LUMINOUS_FLUX_UNIT, IRRADIANCE_UNIT, RADIANT_INTENSITY_UNIT, RADIANCE_UNIT and
		/// RELATIVE_LIGHT_UNIT all point here, and most of them are declared before it.
		/// </summary>
		[CvName("light unit")]
		[Relationship("is_a", "UO", 0)]
		LIGHT_UNIT,
		/// <summary>
		/// Value 158. Its parent, 161, is RADIANCE_UNIT, three members further on.
		/// </summary>
		[CvName("watt per steradian per square meter")]
		[Relationship("is_a", "UO", 161)]
		WATT_PER_STERADIAN_PER_SQUARE_METER,
		[CvName("radiant intensity unit")]
		[Relationship("is_unit_of", "PATO", 1717)]
		[Relationship("is_a", "UO", 157)]
		RADIANT_INTENSITY_UNIT,
		[CvName("microeinstein per square meter per second")]
		[Relationship("is_a", "UO", 154)]
		MICROEINSTEIN_PER_SQUARE_METER_PER_SECOND,
		[CvName("radiance unit")]
		[Relationship("is_unit_of", "PATO", 1299)]
		[Relationship("is_a", "UO", 157)]
		RADIANCE_UNIT,
		[CvName("watt per steradian")]
		[Relationship("is_a", "UO", 159)]
		WATT_PER_STERADIAN,
		/// <summary>
		/// Values 163 to 165. The first two point to PERCENT (187), while VOLUME_PERCENTAGE points
		/// to VOLUME_PER_UNIT_VOLUME (205).
		/// </summary>
		[CvName("mass percentage")]
		[Relationship("is_a", "UO", 187)]
		MASS_PERCENTAGE,
		[CvName("mass volume percentage")]
		[Relationship("is_a", "UO", 187)]
		MASS_VOLUME_PERCENTAGE,
		[CvName("volume percentage")]
		[Relationship("is_a", "UO", 205)]
		VOLUME_PERCENTAGE,
		/// <summary>
		/// Value 166, under DIMENSIONLESS_UNIT (186). The six parts-per members take 167 to 172 and
		/// point back to 166.
		/// </summary>
		[CvName("parts per notation unit")]
		[Relationship("is_a", "UO", 186)]
		PARTS_PER_NOTATION_UNIT,
		[CvName("parts per hundred")]
		[Relationship("is_a", "UO", 166)]
		PARTS_PER_HUNDRED,
		[CvName("parts per thousand")]
		[Relationship("is_a", "UO", 166)]
		PARTS_PER_THOUSAND,
		[CvName("parts per million")]
		[Relationship("is_a", "UO", 166)]
		PARTS_PER_MILLION,
		[CvName("parts per billion")]
		[Relationship("is_a", "UO", 166)]
		PARTS_PER_BILLION,
		[CvName("parts per trillion")]
		[Relationship("is_a", "UO", 166)]
		PARTS_PER_TRILLION,
		[CvName("parts per quadrillion")]
		[Relationship("is_a", "UO", 166)]
		PARTS_PER_QUADRILLION,
		[CvName("gram per milliliter")]
		[Relationship("is_a", "UO", 52)]
		GRAM_PER_MILLILITER,
		[CvName("kilogram per liter")]
		[Relationship("is_a", "UO", 52)]
		KILOGRAM_PER_LITER,
		[CvName("gram per liter")]
		[Relationship("is_a", "UO", 52)]
		GRAM_PER_LITER,
		[CvName("milligram per milliliter")]
		[Relationship("is_a", "UO", 52)]
		MILLIGRAM_PER_MILLILITER,
		/// <summary>
		/// Value 177. UNIT_PER_MILLILITER, UNIT_PER_LITER and MILLIUNITS_PER_MILLILITER point here.
		/// </summary>
		[CvName("unit per volume unit")]
		[Relationship("is_a", "UO", 51)]
		UNIT_PER_VOLUME_UNIT,
		[CvName("unit per milliliter")]
		[Relationship("is_a", "UO", 177)]
		UNIT_PER_MILLILITER,
		[CvName("unit per liter")]
		[Relationship("is_a", "UO", 177)]
		UNIT_PER_LITER,
		[CvName("mass per unit volume")]
		[Relationship("is_a", "UO", 51)]
		MASS_PER_UNIT_VOLUME,
		[CvName("enzyme unit")]
		[Relationship("is_a", "UO", 119)]
		ENZYME_UNIT,
		/// <summary>
		/// Value 182, the parent of MASS_DENSITY_UNIT, AREA_DENSITY_UNIT and LINEAR_DENSITY_UNIT.
		/// Only the last of these is declared after it.
		/// </summary>
		[CvName("density unit")]
		[Relationship("is_unit_of", "PATO", 1019)]
		[Relationship("is_a", "UO", 0)]
		DENSITY_UNIT,
		[CvName("linear density unit")]
		[Relationship("is_unit_of", "PATO", 1352)]
		[Relationship("is_a", "UO", 182)]
		LINEAR_DENSITY_UNIT,
		[CvName("kilogram per meter")]
		[Relationship("is_a", "UO", 183)]
		KILOGRAM_PER_METER,
		[CvName("degree")]
		[Relationship("is_a", "UO", 122)]
		DEGREE,
		/// <summary>
		/// Value 186. PARTS_PER_NOTATION_UNIT, PI, COUNT_UNIT, RATIO, PH, ABSORBANCE_UNIT and
		/// FOLD_DILUTION point here.
		/// </summary>
		[CvName("dimensionless unit")]
		[Relationship("is_a", "UO", 0)]
		DIMENSIONLESS_UNIT,
		/// <summary>
		/// Value 187, a child of RATIO (190), declared three members later. The mass, mass-volume,
		/// purity and confluence percentages point to 187.
		/// </summary>
		[CvName("percent")]
		[Relationship("is_a", "UO", 190)]
		PERCENT,
		[CvName("pi")]
		[Relationship("is_a", "UO", 186)]
		PI,
		/// <summary>
		/// Value 189. MOLECULE_COUNT, COLONY_FORMING_UNIT, PLAQUE_FORMING_UNIT and BASE_PAIR point
		/// here.
		/// </summary>
		[CvName("count unit")]
		[Relationship("is_a", "UO", 186)]
		COUNT_UNIT,
		/// <summary>
		/// RATIO is 190 and holds PERCENT, FRACTION and DECIBEL. FRACTION is 191 and holds
		/// MOLE_FRACTION.
		/// </summary>
		[CvName("ratio")]
		[Relationship("is_a", "UO", 186)]
		RATIO,
		[CvName("fraction")]
		[Relationship("is_a", "UO", 190)]
		FRACTION,
		[CvName("molecule count")]
		[Relationship("is_a", "UO", 189)]
		MOLECULE_COUNT,
		[CvName("purity percentage")]
		[Relationship("is_a", "UO", 187)]
		PURITY_PERCENTAGE,
		[CvName("confluence percentage")]
		[Relationship("is_a", "UO", 187)]
		CONFLUENCE_PERCENTAGE,
		[CvName("degree Fahrenheit")]
		[Relationship("is_a", "UO", 5)]
		DEGREE_FAHRENHEIT,
		/// <summary>
		/// Value 196. Like DECIBEL and MICROLITERS_PER_MINUTE, it is a concrete unit that carries
		/// an is_unit_of link of its own.
		/// </summary>
		[CvName("pH")]
		[Relationship("is_unit_of", "PATO", 1428)]
		[Relationship("is_a", "UO", 186)]
		PH,
		[CvName("liter per kilogram")]
		[Relationship("is_a", "UO", 59)]
		LITER_PER_KILOGRAM,
		[CvName("milliliter per kilogram")]
		[Relationship("is_a", "UO", 59)]
		MILLILITER_PER_KILOGRAM,
		[CvName("microliter per kilogram")]
		[Relationship("is_a", "UO", 59)]
		MICROLITER_PER_KILOGRAM,
		/// <summary>
		/// Value 200, the parent of CELLS_PER_MILLILITER, CELLS_PER_MICROLITER and CELLS_PER_WELL.
		/// </summary>
		[CvName("cell concentration unit")]
		[Relationship("is_a", "UO", 51)]
		CELL_CONCENTRATION_UNIT,
		[CvName("cells per milliliter")]
		[Relationship("is_a", "UO", 200)]
		CELLS_PER_MILLILITER,
		[CvName("catalytic (activity) concentration unit")]
		[Relationship("is_unit_of", "PATO", 1674)]
		[Relationship("is_a", "UO", 51)]
		CATALYTIC_ACTIVITY_CONCENTRATION_UNIT,
		[CvName("katal per cubic meter")]
		[Relationship("is_a", "UO", 202)]
		KATAL_PER_CUBIC_METER,
		[CvName("katal per liter")]
		[Relationship("is_a", "UO", 202)]
		KATAL_PER_LITER,
		/// <summary>
		/// Value 205, the parent of the two milliliter-per-volume members and of VOLUME_PERCENTAGE.
		/// </summary>
		[CvName("volume per unit volume")]
		[Relationship("is_a", "UO", 51)]
		VOLUME_PER_UNIT_VOLUME,
		[CvName("milliliter per cubic meter")]
		[Relationship("is_a", "UO", 205)]
		MILLILITER_PER_CUBIC_METER,
		[CvName("milliliter per liter")]
		[Relationship("is_a", "UO", 205)]
		MILLILITER_PER_LITER,
		[CvName("gram per deciliter")]
		[Relationship("is_a", "UO", 52)]
		GRAM_PER_DECILITER,
		[CvName("deciliter")]
		[Relationship("is_a", "UO", 95)]
		DECILITER,
		[CvName("colony forming unit")]
		[Relationship("is_a", "UO", 189)]
		COLONY_FORMING_UNIT,
		[CvName("plaque forming unit")]
		[Relationship("is_a", "UO", 189)]
		PLAQUE_FORMING_UNIT,
		/// <summary>
		/// Each per-volume category, 212 and 214, is followed directly by its one per-milliliter
		/// child.
		/// </summary>
		[CvName("colony forming unit per volume")]
		[Relationship("is_a", "UO", 51)]
		COLONY_FORMING_UNIT_PER_VOLUME,
		[CvName("colony forming unit per milliliter")]
		[Relationship("is_a", "UO", 212)]
		COLONY_FORMING_UNIT_PER_MILLILITER,
		[CvName("plaque forming unit per volume")]
		[Relationship("is_a", "UO", 51)]
		PLAQUE_FORMING_UNIT_PER_VOLUME,
		[CvName("plaque forming unit per milliliter")]
		[Relationship("is_a", "UO", 214)]
		PLAQUE_FORMING_UNIT_PER_MILLILITER,
		[CvName("disintegrations per second")]
		[Relationship("is_a", "UO", 128)]
		DISINTEGRATIONS_PER_SECOND,
		/// <summary>
		/// Value 217. VOLT and the six prefixed volts at 247 to 252 point here.
		/// </summary>
		[CvName("electric potential difference unit")]
		[Relationship("is_unit_of", "PATO", 1464)]
		[Relationship("is_a", "UO", 0)]
		ELECTRIC_POTENTIAL_DIFFERENCE_UNIT,
		[CvName("volt")]
		[Relationship("is_a", "UO", 217)]
		VOLT,
		/// <summary>
		/// Value 219. Unlike the other categories, its CvName has no "unit" suffix. It is the
		/// parent of COULOMB.
		/// </summary>
		[CvName("electric charge")]
		[Relationship("is_a", "UO", 0)]
		ELECTRIC_CHARGE,
		[CvName("coulomb")]
		[Relationship("is_a", "UO", 219)]
		COULOMB,
		/// <summary>
		/// DALTON and KILODALTON point to MASS_UNIT (2), not to GRAM.
		/// </summary>
		[CvName("dalton")]
		[Relationship("is_a", "UO", 2)]
		DALTON,
		[CvName("kilodalton")]
		[Relationship("is_a", "UO", 2)]
		KILODALTON,
		[CvName("watt-hour")]
		[Relationship("is_a", "UO", 111)]
		WATT_HOUR,
		[CvName("kilowatt-hour")]
		[Relationship("is_a", "UO", 111)]
		KILOWATT_HOUR,
		/// <summary>
		/// Value 225. WEBER, VOLT_HOUR and KILOVOLT_HOUR point here.
		/// </summary>
		[CvName("magnetic flux unit")]
		[Relationship("is_unit_of", "PATO", 1682)]
		[Relationship("is_a", "UO", 0)]
		MAGNETIC_FLUX_UNIT,
		[CvName("weber")]
		[Relationship("is_a", "UO", 225)]
		WEBER,
		[CvName("magnetic flux density unit")]
		[Relationship("is_a", "UO", 0)]
		MAGNETIC_FLUX_DENSITY_UNIT,
		[CvName("tesla")]
		[Relationship("is_a", "UO", 227)]
		TESLA,
		[CvName("volt-hour")]
		[Relationship("is_a", "UO", 225)]
		VOLT_HOUR,
		[CvName("kilovolt-hour")]
		[Relationship("is_a", "UO", 225)]
		KILOVOLT_HOUR,
		/// <summary>
		/// Value 231. The byte-based units, including GIGABYTE and TERABYTE at the end, point here,
		/// as does IMAGE_RESOLUTION_UNIT.
		/// </summary>
		[CvName("information unit")]
		[Relationship("is_a", "UO", 0)]
		INFORMATION_UNIT,
		[CvName("bit")]
		[Relationship("is_a", "UO", 231)]
		BIT,
		[CvName("byte")]
		[Relationship("is_a", "UO", 231)]
		BYTE,
		[CvName("kilobyte")]
		[Relationship("is_a", "UO", 231)]
		KILOBYTE,
		[CvName("megabyte")]
		[Relationship("is_a", "UO", 231)]
		MEGABYTE,
		/// <summary>
		/// Value 236. From DOTS_PER_INCH the chain runs 239, 236, 231, 0, which is four is_a hops
		/// to the root.
		/// </summary>
		[CvName("image resolution unit")]
		[Relationship("is_a", "UO", 231)]
		IMAGE_RESOLUTION_UNIT,
		[CvName("chroma sampling unit")]
		[Relationship("is_a", "UO", 236)]
		CHROMA_SAMPLING_UNIT,
		[CvName("dynamic range unit")]
		[Relationship("is_a", "UO", 236)]
		DYNAMIC_RANGE_UNIT,
		[CvName("spatial resolution unit")]
		[Relationship("is_a", "UO", 236)]
		SPATIAL_RESOLUTION_UNIT,
		[CvName("dots per inch")]
		[Relationship("is_a", "UO", 239)]
		DOTS_PER_INCH,
		[CvName("micron pixel")]
		[Relationship("is_a", "UO", 239)]
		MICRON_PIXEL,
		[CvName("pixels per inch")]
		[Relationship("is_a", "UO", 239)]
		PIXELS_PER_INCH,
		[CvName("pixels per millimeter")]
		[Relationship("is_a", "UO", 239)]
		PIXELS_PER_MILLIMETER,
		/// <summary>
		/// Value 244, a concrete unit that is also the parent of KILOBASEPAIR, MEGABASEPAIR and
		/// GIGABASEPAIR.
		/// </summary>
		[CvName("base pair")]
		[Relationship("is_a", "UO", 189)]
		BASE_PAIR,
		[CvName("kibibyte")]
		[Relationship("is_a", "UO", 231)]
		KIBIBYTE,
		[CvName("mebibyte")]
		[Relationship("is_a", "UO", 231)]
		MEBIBYTE,
		[CvName("millivolt")]
		[Relationship("is_a", "UO", 217)]
		MILLIVOLT,
		[CvName("kilovolt")]
		[Relationship("is_a", "UO", 217)]
		KILOVOLT,
		[CvName("microvolt")]
		[Relationship("is_a", "UO", 217)]
		MICROVOLT,
		[CvName("nanovolt")]
		[Relationship("is_a", "UO", 217)]
		NANOVOLT,
		[CvName("picovolt")]
		[Relationship("is_a", "UO", 217)]
		PICOVOLT,
		[CvName("megavolt")]
		[Relationship("is_a", "UO", 217)]
		MEGAVOLT,
		/// <summary>
		/// Surface tension is 253 and holds the newton-per-meter and dyne units. Viscosity is 256
		/// and holds PASCAL_SECOND and POISE.
		/// </summary>
		[CvName("surface tension unit")]
		[Relationship("is_unit_of", "PATO", 1461)]
		[Relationship("is_a", "UO", 0)]
		SURFACE_TENSION_UNIT,
		[CvName("newton per meter")]
		[Relationship("is_a", "UO", 253)]
		NEWTON_PER_METER,
		[CvName("dyne per cm")]
		[Relationship("is_a", "UO", 253)]
		DYNE_PER_CM,
		[CvName("viscosity unit")]
		[Relationship("is_unit_of", "PATO", 992)]
		[Relationship("is_a", "UO", 0)]
		VISCOSITY_UNIT,
		[CvName("pascal second")]
		[Relationship("is_a", "UO", 256)]
		PASCAL_SECOND,
		[CvName("poise")]
		[Relationship("is_a", "UO", 256)]
		POISE,
		[CvName("decibel")]
		[Relationship("is_unit_of", "PATO", 1521)]
		[Relationship("is_a", "UO", 190)]
		DECIBEL,
		[CvName("effective dose unit")]
		[Relationship("is_unit_of", "PATO", 1747)]
		[Relationship("is_a", "UO", 127)]
		EFFECTIVE_DOSE_UNIT,
		/// <summary>
		/// Value 261, with two subcategories at 262 and 263. SIEMENS and WATT_PER_METER_KELVIN
		/// point to those.
		/// </summary>
		[CvName("conduction unit")]
		[Relationship("is_a", "UO", 0)]
		CONDUCTION_UNIT,
		[CvName("electrical conduction unit")]
		[Relationship("is_unit_of", "PATO", 1757)]
		[Relationship("is_a", "UO", 261)]
		ELECTRICAL_CONDUCTION_UNIT,
		[CvName("heat conduction unit")]
		[Relationship("is_unit_of", "PATO", 1756)]
		[Relationship("is_a", "UO", 261)]
		HEAT_CONDUCTION_UNIT,
		[CvName("siemens")]
		[Relationship("is_a", "UO", 262)]
		SIEMENS,
		[CvName("watt per meter kelvin")]
		[Relationship("is_a", "UO", 263)]
		WATT_PER_METER_KELVIN,
		[CvName("electronvolt")]
		[Relationship("is_a", "UO", 111)]
		ELECTRONVOLT,
		[CvName("electric field strength unit")]
		[Relationship("is_a", "UO", 0)]
		ELECTRIC_FIELD_STRENGTH_UNIT,
		[CvName("volt per meter")]
		[Relationship("is_a", "UO", 267)]
		VOLT_PER_METER,
		[CvName("absorbance unit")]
		[Relationship("is_a", "UO", 186)]
		ABSORBANCE_UNIT,
		/// <summary>
		/// Value 270. Its child, MICROLITERS_PER_MINUTE, also carries an is_unit_of link.
		/// </summary>
		[CvName("volumetric flow rate unit")]
		[Relationship("is_a", "UO", 0)]
		VOLUMETRIC_FLOW_RATE_UNIT,
		[CvName("microliters per minute")]
		[Relationship("is_unit_of", "PATO", 1574)]
		[Relationship("is_a", "UO", 270)]
		MICROLITERS_PER_MINUTE,
		[CvName("millimetres of mercury")]
		[Relationship("is_a", "UO", 109)]
		MILLIMETRES_OF_MERCURY,
		[CvName("milligram per liter")]
		[Relationship("is_a", "UO", 52)]
		MILLIGRAM_PER_LITER,
		[CvName("microgram per milliliter")]
		[Relationship("is_a", "UO", 52)]
		MICROGRAM_PER_MILLILITER,
		[CvName("nanogram per milliliter")]
		[Relationship("is_a", "UO", 52)]
		NANOGRAM_PER_MILLILITER,
		/// <summary>
		/// Value 276, the parent of UG_DISK and NMOLE_DISK, whose CvNames contain slashes.
		/// </summary>
		[CvName("amount per container")]
		[Relationship("is_a", "UO", 51)]
		AMOUNT_PER_CONTAINER,
		[CvName("ug/disk")]
		[Relationship("is_a", "UO", 276)]
		UG_DISK,
		[CvName("nmole/disk")]
		[Relationship("is_a", "UO", 276)]
		NMOLE_DISK,
		[CvName("milliunits per milliliter")]
		[Relationship("is_a", "UO", 177)]
		MILLIUNITS_PER_MILLILITER,
		/// <summary>
		/// Value 280. Its four count children are at 281, 282, 284 and 285, with
		/// KILOGRAM_PER_HECTARE at 283 between them.
		/// </summary>
		[CvName("rate unit")]
		[Relationship("is_a", "UO", 0)]
		RATE_UNIT,
		[CvName("count per nanomolar second")]
		[Relationship("is_a", "UO", 280)]
		COUNT_PER_NANOMOLAR_SECOND,
		[CvName("count per molar second")]
		[Relationship("is_a", "UO", 280)]
		COUNT_PER_MOLAR_SECOND,
		[CvName("kilogram per hectare")]
		[Relationship("is_a", "UO", 54)]
		KILOGRAM_PER_HECTARE,
		[CvName("count per nanomolar")]
		[Relationship("is_a", "UO", 280)]
		COUNT_PER_NANOMOLAR,
		[CvName("count per molar")]
		[Relationship("is_a", "UO", 280)]
		COUNT_PER_MOLAR,
		/// <summary>
		/// The prefixes take values 286 to 306, all under PREFIX (46). They are not in magnitude
		/// order, since HECTO follows YOTTA, and 301 belongs to a non-prefix member.
		/// </summary>
		[CvName("yotta")]
		[Relationship("is_a", "UO", 46)]
		YOTTA,
		[CvName("hecto")]
		[Relationship("is_a", "UO", 46)]
		HECTO,
		[CvName("zetta")]
		[Relationship("is_a", "UO", 46)]
		ZETTA,
		[CvName("exa")]
		[Relationship("is_a", "UO", 46)]
		EXA,
		[CvName("peta")]
		[Relationship("is_a", "UO", 46)]
		PETA,
		[CvName("tera")]
		[Relationship("is_a", "UO", 46)]
		TERA,
		[CvName("giga")]
		[Relationship("is_a", "UO", 46)]
		GIGA,
		[CvName("mega")]
		[Relationship("is_a", "UO", 46)]
		MEGA,
		[CvName("kilo")]
		[Relationship("is_a", "UO", 46)]
		KILO,
		[CvName("deca")]
		[Relationship("is_a", "UO", 46)]
		DECA,
		[CvName("deci")]
		[Relationship("is_a", "UO", 46)]
		DECI,
		[CvName("milli")]
		[Relationship("is_a", "UO", 46)]
		MILLI,
		[CvName("centi")]
		[Relationship("is_a", "UO", 46)]
		CENTI,
		[CvName("micro")]
		[Relationship("is_a", "UO", 46)]
		MICRO,
		[CvName("nano")]
		[Relationship("is_a", "UO", 46)]
		NANO,
		/// <summary>
		/// Value 301. It points to MASS_DENSITY_UNIT (52), not PREFIX. It sits between NANO and
		/// PICO, so moving it would renumber PICO through TERABYTE, including the parents at 307,
		/// 310, 312, 315 and 319.
		/// </summary>
		[CvName("microgram per liter")]
		[Relationship("is_a", "UO", 52)]
		MICROGRAM_PER_LITER,
		[CvName("pico")]
		[Relationship("is_a", "UO", 46)]
		PICO,
		[CvName("femto")]
		[Relationship("is_a", "UO", 46)]
		FEMTO,
		[CvName("atto")]
		[Relationship("is_a", "UO", 46)]
		ATTO,
		[CvName("zepto")]
		[Relationship("is_a", "UO", 46)]
		ZEPTO,
		[CvName("yocto")]
		[Relationship("is_a", "UO", 46)]
		YOCTO,
		/// <summary>
		/// DOSE_UNIT is 307 and DOSAGE_UNIT is 310. Both sit under CONCENTRATION_UNIT (51), and
		/// each is followed by its children.
		/// </summary>
		[CvName("dose unit")]
		[Relationship("is_a", "UO", 51)]
		DOSE_UNIT,
		[CvName("milligram per kilogram")]
		[Relationship("is_a", "UO", 307)]
		MILLIGRAM_PER_KILOGRAM,
		[CvName("milligram per square meter")]
		[Relationship("is_a", "UO", 307)]
		MILLIGRAM_PER_SQUARE_METER,
		[CvName("dosage unit")]
		[Relationship("is_a", "UO", 51)]
		DOSAGE_UNIT,
		[CvName("milligram per kilogram per day")]
		[Relationship("is_a", "UO", 310)]
		MILLIGRAM_PER_KILOGRAM_PER_DAY,
		/// <summary>
		/// Value 312, under LIGHT_UNIT. The luminescence and fluorescence units point to 312.
		/// </summary>
		[CvName("relative light unit")]
		[Relationship("is_a", "UO", 157)]
		RELATIVE_LIGHT_UNIT,
		[CvName("relative luminescence unit")]
		[Relationship("is_a", "UO", 312)]
		RELATIVE_LUMINESCENCE_UNIT,
		[CvName("relative fluorescence unit")]
		[Relationship("is_a", "UO", 312)]
		RELATIVE_FLUORESCENCE_UNIT,
		/// <summary>
		/// Value 315. FORMAZIN_NEPHELOMETRIC_UNIT, at 318, is its child.
		/// </summary>
		[CvName("turbidity unit")]
		[Relationship("is_a", "UO", 0)]
		TURBIDITY_UNIT,
		[CvName("cells per microliter")]
		[Relationship("is_a", "UO", 200)]
		CELLS_PER_MICROLITER,
		[CvName("cells per well")]
		[Relationship("is_a", "UO", 200)]
		CELLS_PER_WELL,
		[CvName("formazin nephelometric unit")]
		[Relationship("is_a", "UO", 315)]
		FORMAZIN_NEPHELOMETRIC_UNIT,
		/// <summary>
		/// Value 319. It sits under CONCENTRATION_UNIT (51), not RADIATION_UNIT (127).
		/// CURIE_PER_LITER and MICROCURIE_PER_MILLILITER point to it.
		/// </summary>
		[CvName("radioactivity concentration")]
		[Relationship("is_a", "UO", 51)]
		RADIOACTIVITY_CONCENTRATION,
		[CvName("curie per liter")]
		[Relationship("is_a", "UO", 319)]
		CURIE_PER_LITER,
		[CvName("microcurie per milliliter")]
		[Relationship("is_a", "UO", 319)]
		MICROCURIE_PER_MILLILITER,
		[CvName("fold dilution")]
		[Relationship("is_a", "UO", 186)]
		FOLD_DILUTION,
		[CvName("ton per hectare")]
		[Relationship("is_a", "UO", 54)]
		TON_PER_HECTARE,
		[CvName("square angstrom")]
		[Relationship("is_a", "UO", 47)]
		SQUARE_ANGSTROM,
		/// <summary>
		/// Value 325. It points to 106, the concrete unit HERTZ, rather than to FREQUENCY_UNIT.
		/// </summary>
		[CvName("megaHertz")]
		[Relationship("is_a", "UO", 106)]
		MEGAHERTZ,
		[CvName("centiMorgan")]
		[Relationship("is_a", "UO", 1)]
		CENTIMORGAN,
		[CvName("centiRay")]
		[Relationship("is_a", "UO", 1)]
		CENTIRAY,
		/// <summary>
		/// Values 328 to 330, all under BASE_PAIR (244).
		/// </summary>
		[CvName("kilobasepair")]
		[Relationship("is_a", "UO", 244)]
		KILOBASEPAIR,
		[CvName("megabasepair")]
		[Relationship("is_a", "UO", 244)]
		MEGABASEPAIR,
		[CvName("gigabasepair")]
		[Relationship("is_a", "UO", 244)]
		GIGABASEPAIR,
		/// <summary>
		/// GIGABYTE is 331 and TERABYTE is 332, the last values. A member added after TERABYTE
		/// takes 333 and changes no existing value or link.
		/// </summary>
		[CvName("gigabyte")]
		[Relationship("is_a", "UO", 231)]
		GIGABYTE,
		[CvName("terabyte")]
		[Relationship("is_a", "UO", 231)]
		TERABYTE,
	}
}

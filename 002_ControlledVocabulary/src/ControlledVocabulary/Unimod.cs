/*
 * Declares the UNIMOD controlled vocabulary as an int-backed enum whose members carry their data
 * in attributes rather than code: a fixed integer value, a CvName string with the term's printed
 * spelling, and a Relationship link into the term tree. Attributes are metadata, so their values
 * can only be read by reflection over the enum's fields. The member identifier is only a C#-legal
 * rewrite of the CvName text. The type-level Vocabulary attribute names "UNIMOD" and ends with
 * "UNIMOD:0", matching UNIMOD_ROOT_NODE's value. Each later member links is_a to value 0, so the
 * tree is one level deep, and values rise through the file with gaps.
 */
namespace ControlledVocabulary {
    using ControlledVocabulary;
    
    
    /// <summary>
    /// UNIMOD
    /// </summary>
    [Vocabulary("UNIMOD", null, null, null, "UNIMOD:0")]
    public enum Unimod {
        
        /// <summary>
        /// Value 0 makes this member default(Unimod), so an unassigned field, a new array slot or
        /// the out value of a failed Enum.TryParse all read as the root rather than as a term with
        /// a parent. It is the only member with no Relationship attribute, which marks it as the
        /// top of the tree. Its CvName shows the simplest identifier rule: "unimod root node",
        /// uppercased with each space turned into an underscore, gives UNIMOD_ROOT_NODE. Changing
        /// this value would also change what default(Unimod) means.
        /// </summary>
        [CvName("unimod root node")]
        UNIMOD_ROOT_NODE = 0,
        
        /// <summary>
        /// The identifier comes from the CvName by uppercasing, so "Acetyl" becomes ACETYL.
        /// Enum.ToString and Enum.GetName return the identifier, so ACETYL.ToString() gives
        /// "ACETYL", not the vocabulary spelling "Acetyl". Text that has to match the vocabulary
        /// must come from the CvName attribute. The Relationship here gives the link kind is_a, the
        /// vocabulary "UNIMOD" and the literal 0, the root's value. The same triple recurs on each
        /// member below, which makes each one a direct child of the root.
        /// </summary>
        [CvName("Acetyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        ACETYL = 1,
        
        /// <summary>
        /// The enum has no [Flags] attribute and its values are plain codes, not bits, so combining
        /// members with | yields unrelated members: ACETYL | AMIDATED is 1 | 2 = 3, which is
        /// BIOTIN. A peptide carrying several terms needs a collection of Unimod values, not one
        /// OR-ed value. Arithmetic on values has no meaning either: AMIDATED + 1 is BIOTIN only
        /// because 1 through 13 happen to be consecutive.
        /// </summary>
        [CvName("Amidated")]
        [Relationship("is_a", "UNIMOD", 0)]
        AMIDATED = 2,
        
        /// <summary>
        /// Values 1 through 13 run without a gap, so over that span each int is a defined member;
        /// the first hole opens at 14, just after ICAT_D. Later entries whose CvName contains
        /// "Biotin", such as "NHS-LC-Biotin" at 92 or "Biotin-HPDP" at 290, are separate members
        /// with their own values and their own is_a link to the root. They are not children of
        /// BIOTIN.
        /// </summary>
        [CvName("Biotin")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTIN = 3,
        
        [CvName("Carbamidomethyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        CARBAMIDOMETHYL = 4,
        
        [CvName("Carbamyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        CARBAMYL = 5,
        
        [CvName("Carboxymethyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        CARBOXYMETHYL = 6,
        
        [CvName("Deamidated")]
        [Relationship("is_a", "UNIMOD", 0)]
        DEAMIDATED = 7,
        
        /// <summary>
        /// A hyphen in the CvName becomes an underscore: "ICAT-G" gives ICAT_G. The rewrite keeps
        /// letters and digits, uppercases them, and turns each run of other characters into a
        /// single underscore. The entries below trace that rule through colons, parentheses,
        /// arrows, plus signs, slashes and brackets.
        /// </summary>
        [CvName("ICAT-G")]
        [Relationship("is_a", "UNIMOD", 0)]
        ICAT_G = 8,
        
        /// <summary>
        /// Trace of the rewrite: in "ICAT-G:2H(8)", "-" becomes "_", ":" becomes "_", "(" becomes
        /// "_", and the closing ")" at the end becomes a trailing "_", giving ICAT_G_2H_8_. A final
        /// parenthesis always leaves that trailing underscore. This labelled variant has value 9
        /// and is its own member; nothing links it to ICAT_G (8) except the shared name prefix.
        /// </summary>
        [CvName("ICAT-G:2H(8)")]
        [Relationship("is_a", "UNIMOD", 0)]
        ICAT_G_2H_8_ = 9,
        
        /// <summary>
        /// A run of several punctuation characters collapses to one underscore: "Met-&gt;Hse" has
        /// the two-character run "-&gt;", giving MET_HSE, not MET__HSE. The arrow and a single
        /// hyphen rewrite the same way, so the identifier alone does not show whether the CvName
        /// had "-&gt;" or "-"; "Met-Hse" would give MET_HSE too. Code that must print or match the
        /// term reads CvName instead of rebuilding it from the identifier.
        /// </summary>
        [CvName("Met->Hse")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_HSE = 10,
        
        [CvName("Met->Hsl")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_HSL = 11,
        
        /// <summary>
        /// Values do not follow name families: ICAT_D_2H_8_ is 12 while the unlabelled ICAT_D is
        /// 13, the reverse of the order used for ICAT_G (8) and ICAT_G_2H_8_ (9). Grouping base and
        /// labelled forms has to be done on the CvName text; comparing values or taking value + 1
        /// does not find a related term.
        /// </summary>
        [CvName("ICAT-D:2H(8)")]
        [Relationship("is_a", "UNIMOD", 0)]
        ICAT_D_2H_8_ = 12,
        
        [CvName("ICAT-D")]
        [Relationship("is_a", "UNIMOD", 0)]
        ICAT_D = 13,
        
        /// <summary>
        /// Values jump from 13 to 17 here, so 14, 15 and 16 belong to no member. A cast such as
        /// (Unimod)14 still compiles and runs, holding 14: Enum.IsDefined returns false for it,
        /// Enum.GetName returns null, and ToString returns "14". Enum.Parse also accepts the
        /// numeric string "14" and returns that undefined value. Input parsed from text or read as
        /// an int therefore needs an Enum.IsDefined check before it is treated as a term.
        /// </summary>
        [CvName("NIPCAM")]
        [Relationship("is_a", "UNIMOD", 0)]
        NIPCAM = 17,
        
        [CvName("PEO-Iodoacetyl-LC-Biotin")]
        [Relationship("is_a", "UNIMOD", 0)]
        PEO_IODOACETYL_LC_BIOTIN = 20,
        
        /// <summary>
        /// After 21 the next value is 23, so 22 is another hole, between PHOSPHO and DEHYDRATED.
        /// The identifier for a single-word CvName like "Phospho" is just its uppercase form.
        /// Compound names that include it, such as "Label:13C(9)+Phospho" at 185 and "Thiophospho"
        /// at 260, are independent members with their own values.
        /// </summary>
        [CvName("Phospho")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHOSPHO = 21,
        
        [CvName("Dehydrated")]
        [Relationship("is_a", "UNIMOD", 0)]
        DEHYDRATED = 23,
        
        [CvName("Propionamide")]
        [Relationship("is_a", "UNIMOD", 0)]
        PROPIONAMIDE = 24,
        
        [CvName("Pyridylacetyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        PYRIDYLACETYL = 25,
        
        [CvName("Pyro-carbamidomethyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        PYRO_CARBAMIDOMETHYL = 26,
        
        [CvName("Glu->pyro-Glu")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLU_PYRO_GLU = 27,
        
        [CvName("Gln->pyro-Glu")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLN_PYRO_GLU = 28,
        
        [CvName("SMA")]
        [Relationship("is_a", "UNIMOD", 0)]
        SMA = 29,
        
        /// <summary>
        /// A colon becomes an underscore, so "Cation:Na" gives CATION_NA. The other cation entries
        /// follow the same pattern, and bracketed suffixes rewrite like parentheses (see
        /// CATION_CU_I_ at 531 and the run from CATION_LI at 950). Their values are scattered over
        /// 30, 530, 531 and 950 to 956, so a test for "is a cation" cannot use a value range and
        /// has to check the CvName prefix.
        /// </summary>
        [CvName("Cation:Na")]
        [Relationship("is_a", "UNIMOD", 0)]
        CATION_NA = 30,
        
        [CvName("Pyridylethyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        PYRIDYLETHYL = 31,
        
        /// <summary>
        /// Values 32 and 33 have no member. METHYL (34), DIMETHYL (36) and TRIMETHYL (37) surround
        /// OXIDATION at 35, so the count prefix in the name does not map onto any value step.
        /// DIMETHYL is neither METHYL + 1 nor METHYL * 2, which would be 35 and 68.
        /// </summary>
        [CvName("Methyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        METHYL = 34,
        
        [CvName("Oxidation")]
        [Relationship("is_a", "UNIMOD", 0)]
        OXIDATION = 35,
        
        [CvName("Dimethyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIMETHYL = 36,
        
        [CvName("Trimethyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRIMETHYL = 37,
        
        /// <summary>
        /// No member has value 38, the hole between TRIMETHYL (37) and METHYLTHIO (39). Names
        /// without punctuation flatten into one run: "Methylthio" becomes METHYLTHIO. Since the
        /// whole name is uppercased, "MethylThio" would give the same identifier, and the
        /// capitalisation of the CvName cannot be read back from it.
        /// </summary>
        [CvName("Methylthio")]
        [Relationship("is_a", "UNIMOD", 0)]
        METHYLTHIO = 39,
        
        [CvName("Sulfo")]
        [Relationship("is_a", "UNIMOD", 0)]
        SULFO = 40,
        
        /// <summary>
        /// HEX (41) is the plain "Hex" entry. Composition entries such as "Hex(3)" (HEX_3_, 144) or
        /// "Hex(5)HexNAc(4)" (HEX_5_HEXNAC_4_, 311) are siblings with their own values, and all of
        /// them point to the root, not to HEX. HEX and HEX_3_ differ only by the "_3_" that the
        /// parenthesised count leaves behind.
        /// </summary>
        [CvName("Hex")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX = 41,
        
        [CvName("Lipoyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        LIPOYL = 42,
        
        /// <summary>
        /// Uppercasing folds case, so "HexNAc" becomes HEXNAC and the capital N and A inside the
        /// CvName cannot be recovered from the identifier. A lookup that starts from user text has
        /// to compare against the CvName spelling. Matching against Enum names needs a
        /// case-insensitive comparison and still fails on any punctuation.
        /// </summary>
        [CvName("HexNAc")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEXNAC = 43,
        
        [CvName("Farnesyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        FARNESYL = 44,
        
        [CvName("Myristoyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        MYRISTOYL = 45,
        
        [CvName("PyridoxalPhosphate")]
        [Relationship("is_a", "UNIMOD", 0)]
        PYRIDOXALPHOSPHATE = 46,
        
        [CvName("Palmitoyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        PALMITOYL = 47,
        
        [CvName("GeranylGeranyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        GERANYLGERANYL = 48,
        
        [CvName("Phosphopantetheine")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHOSPHOPANTETHEINE = 49,
        
        [CvName("FAD")]
        [Relationship("is_a", "UNIMOD", 0)]
        FAD = 50,
        
        [CvName("Tripalmitate")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRIPALMITATE = 51,
        
        [CvName("Guanidinyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        GUANIDINYL = 52,
        
        [CvName("HNE")]
        [Relationship("is_a", "UNIMOD", 0)]
        HNE = 53,
        
        [CvName("Glucuronyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLUCURONYL = 54,
        
        [CvName("Glutathione")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLUTATHIONE = 55,
        
        /// <summary>
        /// Trace: "Acetyl:2H(3)" turns ":" into "_", "(" into "_" and the final ")" into a trailing
        /// "_", giving ACETYL_2H_3_. Its value, 56, sits far from ACETYL (1), and its Relationship
        /// names the root rather than ACETYL. The tree therefore does not record that one is a
        /// labelled form of the other; only the shared "Acetyl" prefix in the CvName does.
        /// </summary>
        [CvName("Acetyl:2H(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        ACETYL_2H_3_ = 56,
        
        /// <summary>
        /// No member has value 57. Together with the other holes, this means a loop from 0 to the
        /// largest value, 1846, meets many ints that are not terms. To list members, Enum.GetValues
        /// returns only the declared values, sorted by value.
        /// </summary>
        [CvName("Propionyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        PROPIONYL = 58,
        
        /// <summary>
        /// Digits that start a segment after an underscore stay as they are: "Propionyl:13C(3)"
        /// gives PROPIONYL_13C_3_. Here "13C" is legal because it does not start the identifier.
        /// Only a CvName that begins with a digit needs an extra leading underscore, as with _2HPG
        /// further down.
        /// </summary>
        [CvName("Propionyl:13C(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        PROPIONYL_13C_3_ = 59,
        
        [CvName("GIST-Quat")]
        [Relationship("is_a", "UNIMOD", 0)]
        GIST_QUAT = 60,
        
        [CvName("GIST-Quat:2H(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        GIST_QUAT_2H_3_ = 61,
        
        [CvName("GIST-Quat:2H(6)")]
        [Relationship("is_a", "UNIMOD", 0)]
        GIST_QUAT_2H_6_ = 62,
        
        [CvName("GIST-Quat:2H(9)")]
        [Relationship("is_a", "UNIMOD", 0)]
        GIST_QUAT_2H_9_ = 63,
        
        /// <summary>
        /// SUCCINYL (64) is followed by SUCCINYL_2H_4_ (65) and SUCCINYL_13C_4_ (66), one of the
        /// few places where a base name and its labelled forms take consecutive values. The next
        /// member, IMINOBIOTIN, jumps to 89, leaving 67 through 88 without a member.
        /// </summary>
        [CvName("Succinyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        SUCCINYL = 64,
        
        [CvName("Succinyl:2H(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        SUCCINYL_2H_4_ = 65,
        
        [CvName("Succinyl:13C(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        SUCCINYL_13C_4_ = 66,
        
        /// <summary>
        /// IMINOBIOTIN opens the values after the 67 to 88 hole. A switch over Unimod accepts any
        /// int constant cast to the enum, so a case written as (Unimod)70 compiles yet can never
        /// match a declared member. Cases written with identifiers stay tied to declared values.
        /// </summary>
        [CvName("Iminobiotin")]
        [Relationship("is_a", "UNIMOD", 0)]
        IMINOBIOTIN = 89,
        
        [CvName("ESP")]
        [Relationship("is_a", "UNIMOD", 0)]
        ESP = 90,
        
        [CvName("ESP:2H(10)")]
        [Relationship("is_a", "UNIMOD", 0)]
        ESP_2H_10_ = 91,
        
        [CvName("NHS-LC-Biotin")]
        [Relationship("is_a", "UNIMOD", 0)]
        NHS_LC_BIOTIN = 92,
        
        [CvName("EDT-maleimide-PEO-biotin")]
        [Relationship("is_a", "UNIMOD", 0)]
        EDT_MALEIMIDE_PEO_BIOTIN = 93,
        
        [CvName("IMID")]
        [Relationship("is_a", "UNIMOD", 0)]
        IMID = 94,
        
        [CvName("IMID:2H(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        IMID_2H_4_ = 95,
        
        /// <summary>
        /// Value 96 has no member, and after this entry 98 through 104 are empty as well, up to
        /// ICAT_C at 105. The base form PROPIONAMIDE is at 24, so a labelled term and its base can
        /// sit more than 70 apart in value.
        /// </summary>
        [CvName("Propionamide:2H(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        PROPIONAMIDE_2H_3_ = 97,
        
        /// <summary>
        /// ICAT_C (105) and ICAT_C_13C_9_ (106) are another base and labelled pair. The rewrite
        /// treats "13C(9)" the same as "2H(8)" did at ICAT_G_2H_8_: the parenthesised count becomes
        /// "_9_".
        /// </summary>
        [CvName("ICAT-C")]
        [Relationship("is_a", "UNIMOD", 0)]
        ICAT_C = 105,
        
        [CvName("ICAT-C:13C(9)")]
        [Relationship("is_a", "UNIMOD", 0)]
        ICAT_C_13C_9_ = 106,
        
        [CvName("FormylMet")]
        [Relationship("is_a", "UNIMOD", 0)]
        FORMYLMET = 107,
        
        [CvName("Nethylmaleimide")]
        [Relationship("is_a", "UNIMOD", 0)]
        NETHYLMALEIMIDE = 108,
        
        [CvName("OxLysBiotinRed")]
        [Relationship("is_a", "UNIMOD", 0)]
        OXLYSBIOTINRED = 112,
        
        [CvName("OxLysBiotin")]
        [Relationship("is_a", "UNIMOD", 0)]
        OXLYSBIOTIN = 113,
        
        [CvName("OxProBiotinRed")]
        [Relationship("is_a", "UNIMOD", 0)]
        OXPROBIOTINRED = 114,
        
        [CvName("OxProBiotin")]
        [Relationship("is_a", "UNIMOD", 0)]
        OXPROBIOTIN = 115,
        
        [CvName("OxArgBiotin")]
        [Relationship("is_a", "UNIMOD", 0)]
        OXARGBIOTIN = 116,
        
        [CvName("OxArgBiotinRed")]
        [Relationship("is_a", "UNIMOD", 0)]
        OXARGBIOTINRED = 117,
        
        [CvName("EDT-iodoacetyl-PEO-biotin")]
        [Relationship("is_a", "UNIMOD", 0)]
        EDT_IODOACETYL_PEO_BIOTIN = 118,
        
        [CvName("IBTP")]
        [Relationship("is_a", "UNIMOD", 0)]
        IBTP = 119,
        
        [CvName("GG")]
        [Relationship("is_a", "UNIMOD", 0)]
        GG = 121,
        
        [CvName("Formyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        FORMYL = 122,
        
        [CvName("ICAT-H")]
        [Relationship("is_a", "UNIMOD", 0)]
        ICAT_H = 123,
        
        [CvName("ICAT-H:13C(6)")]
        [Relationship("is_a", "UNIMOD", 0)]
        ICAT_H_13C_6_ = 124,
        
        /// <summary>
        /// No member has value 125, between ICAT_H_13C_6_ (124) and THIOACYL (126). In the entries
        /// that follow (FLUORO 127, IODO 129, DIIODO 130, TRIIODO 131), the "Di" and "Tri" prefixes
        /// are part of one word and produce separate members, not a count field. Value 128 is taken
        /// by FLUORESCEIN in between.
        /// </summary>
        [CvName("Thioacyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        THIOACYL = 126,
        
        [CvName("Fluoro")]
        [Relationship("is_a", "UNIMOD", 0)]
        FLUORO = 127,
        
        [CvName("Fluorescein")]
        [Relationship("is_a", "UNIMOD", 0)]
        FLUORESCEIN = 128,
        
        [CvName("Iodo")]
        [Relationship("is_a", "UNIMOD", 0)]
        IODO = 129,
        
        [CvName("Diiodo")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIIODO = 130,
        
        [CvName("Triiodo")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRIIODO = 131,
        
        [CvName("Myristoleyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        MYRISTOLEYL = 134,
        
        /// <summary>
        /// The minus sign does not survive the rewrite. In "Myristoyl+Delta:H(-4)", "+" becomes
        /// "_", ":" becomes "_", "(-" as one run becomes "_", and ")" becomes "_", giving
        /// MYRISTOYL_DELTA_H_4_. A CvName with H(4) in place of H(-4) would produce the same
        /// identifier, and two members with one identifier do not compile. A new term that differs
        /// from an existing one only by sign therefore needs a hand-chosen identifier. Only the
        /// CvName keeps the signed value.
        /// </summary>
        [CvName("Myristoyl+Delta:H(-4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        MYRISTOYL_DELTA_H_4_ = 135,
        
        [CvName("Benzoyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        BENZOYL = 136,
        
        /// <summary>
        /// Counts between names are rewritten in place. In "Hex(5)HexNAc(2)", "(" becomes "_", the
        /// ")" before the next letters becomes "_", and the final ")" becomes "_", giving
        /// HEX_5_HEXNAC_2_. The numbers can be read from the identifier, but a count and the
        /// following name are separated only by an underscore. The CvName is the form that keeps
        /// the parentheses.
        /// </summary>
        [CvName("Hex(5)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_5_HEXNAC_2_ = 137,
        
        [CvName("Dansyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        DANSYL = 139,
        
        /// <summary>
        /// A lowercase CvName is uppercased like any other: "a-type-ion" gives A_TYPE_ION.
        /// Enum.Parse(typeof(Unimod), "a_type_ion") fails because name matching is case-sensitive
        /// by default, while the overload with ignoreCase set to true succeeds. Neither accepts the
        /// CvName itself, because hyphens are not legal in an identifier.
        /// </summary>
        [CvName("a-type-ion")]
        [Relationship("is_a", "UNIMOD", 0)]
        A_TYPE_ION = 140,
        
        [CvName("Amidine")]
        [Relationship("is_a", "UNIMOD", 0)]
        AMIDINE = 141,
        
        /// <summary>
        /// Component order follows the CvName as written. "HexNAc(1)dHex(1)" puts dHex last and
        /// yields HEXNAC_1_DHEX_1_, while later compositions such as "dHex(1)Hex(3)HexNAc(4)" at
        /// 305 put dHex first. Matching a composition against these members has to use the exact
        /// spelling stored in CvName, because neither the identifiers nor the values follow a
        /// single normalised order.
        /// </summary>
        [CvName("HexNAc(1)dHex(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEXNAC_1_DHEX_1_ = 142,
        
        [CvName("HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEXNAC_2_ = 143,
        
        /// <summary>
        /// A single count leaves underscores on both sides: "Hex(3)" gives HEX_3_. Values 139 to
        /// 162 run without a hole through this block. The block is not sorted by size or component,
        /// though: HEX_3_ (144) comes between HEXNAC_2_ (143) and HEXNAC_1_DHEX_2_ (145).
        /// </summary>
        [CvName("Hex(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_ = 144,
        
        [CvName("HexNAc(1)dHex(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEXNAC_1_DHEX_2_ = 145,
        
        [CvName("Hex(1)HexNAc(1)dHex(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_1_DHEX_1_ = 146,
        
        [CvName("HexNAc(2)dHex(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEXNAC_2_DHEX_1_ = 147,
        
        [CvName("Hex(1)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_2_ = 148,
        
        [CvName("Hex(1)HexNAc(1)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_1_NEUAC_1_ = 149,
        
        [CvName("HexNAc(2)dHex(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEXNAC_2_DHEX_2_ = 150,
        
        [CvName("Hex(1)HexNAc(2)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_2_PENT_1_ = 151,
        
        [CvName("Hex(1)HexNAc(2)dHex(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_2_DHEX_1_ = 152,
        
        [CvName("Hex(2)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_2_ = 153,
        
        [CvName("Hex(3)HexNAc(1)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_1_PENT_1_ = 154,
        
        [CvName("Hex(1)HexNAc(2)dHex(1)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_2_DHEX_1_PENT_1_ = 155,
        
        [CvName("Hex(1)HexNAc(2)dHex(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_2_DHEX_2_ = 156,
        
        [CvName("Hex(2)HexNAc(2)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_2_PENT_1_ = 157,
        
        [CvName("Hex(2)HexNAc(2)dHex(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_2_DHEX_1_ = 158,
        
        [CvName("Hex(3)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_2_ = 159,
        
        [CvName("Hex(1)HexNAc(1)NeuAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_1_NEUAC_2_ = 160,
        
        [CvName("Hex(3)HexNAc(2)Phos(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_2_PHOS_1_ = 161,
        
        /// <summary>
        /// Trace: in "Delta:S(-1)Se(1)", ":" becomes "_", "(-" as one run becomes "_", the ")"
        /// before "Se" becomes "_", "(" becomes "_", and the final ")" becomes "_", giving
        /// DELTA_S_1_SE_1_. The -1 and the 1 look identical in the identifier; only the CvName
        /// records which count is negative. The same suffix reappears in
        /// MOLYBDOPTERINGD_DELTA_S_1_SE_1_ at 415.
        /// </summary>
        [CvName("Delta:S(-1)Se(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DELTA_S_1_SE_1_ = 162,
        
        /// <summary>
        /// Values 163 through 169 have no member. Trace: "Delta:H(1)N(-1)18O(1)" gives
        /// DELTA_H_1_N_1_18O_1_. The "18O" segment starts with digits but follows an underscore, so
        /// it needs no extra prefix, and the -1 on N loses its sign as at DELTA_S_1_SE_1_.
        /// </summary>
        [CvName("Delta:H(1)N(-1)18O(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DELTA_H_1_N_1_18O_1_ = 170,
        
        [CvName("NBS:13C(6)")]
        [Relationship("is_a", "UNIMOD", 0)]
        NBS_13C_6_ = 171,
        
        [CvName("NBS")]
        [Relationship("is_a", "UNIMOD", 0)]
        NBS = 172,
        
        [CvName("BHT")]
        [Relationship("is_a", "UNIMOD", 0)]
        BHT = 176,
        
        [CvName("DAET")]
        [Relationship("is_a", "UNIMOD", 0)]
        DAET = 178,
        
        /// <summary>
        /// Values 179 through 183 have no member; the previous entry, DAET, is 178, and 177 is
        /// empty too. "Label:13C(9)" rewrites to LABEL_13C_9_. Entries named "Label:" are spread
        /// over 184, 188, 193, 258, 259, 262 and many values below, so finding all of them means
        /// scanning CvName prefixes, not a value range.
        /// </summary>
        [CvName("Label:13C(9)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_9_ = 184,
        
        /// <summary>
        /// A combined term is its own member, not a combination of others. LABEL_13C_9_PHOSPHO is
        /// 185, while LABEL_13C_9_ | PHOSPHO evaluates to 184 | 21 = 189, a value with no member
        /// (189 to 192 are empty). In the CvName, ")" and "+" sit together and form one run, so
        /// "(9)+" gives "_9_" and then the next word.
        /// </summary>
        [CvName("Label:13C(9)+Phospho")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_9_PHOSPHO = 185,
        
        [CvName("HPG")]
        [Relationship("is_a", "UNIMOD", 0)]
        HPG = 186,
        
        /// <summary>
        /// C# identifiers cannot begin with a digit, so a CvName that starts with one gets a
        /// leading underscore: "2HPG" becomes _2HPG. Without that prefix the member would not
        /// compile. The rewrite adds this underscore, so code that strips underscores to compare
        /// identifiers with CvName text has to treat a leading one separately.
        /// </summary>
        [CvName("2HPG")]
        [Relationship("is_a", "UNIMOD", 0)]
        _2HPG = 187,
        
        [CvName("Label:13C(6)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_6_ = 188,
        
        /// <summary>
        /// Value 193 follows the empty range 189 to 192. The 18O labels are not adjacent:
        /// LABEL_18O_2_ is 193 while LABEL_18O_1_ is 258. The count written in the name and the
        /// value order disagree.
        /// </summary>
        [CvName("Label:18O(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_18O_2_ = 193,
        
        [CvName("AccQTag")]
        [Relationship("is_a", "UNIMOD", 0)]
        ACCQTAG = 194,
        
        [CvName("QAT")]
        [Relationship("is_a", "UNIMOD", 0)]
        QAT = 195,
        
        [CvName("QAT:2H(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        QAT_2H_3_ = 196,
        
        [CvName("EQAT")]
        [Relationship("is_a", "UNIMOD", 0)]
        EQAT = 197,
        
        [CvName("EQAT:2H(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        EQAT_2H_5_ = 198,
        
        /// <summary>
        /// This labelled form of DIMETHYL (36) has value 199. Further forms appear at 330
        /// (DIMETHYL_2H_6_13C_2_), 510 (DIMETHYL_2H_4_13C_2_) and 1291 (DIMETHYL_2H_6_). Each is a
        /// direct child of the root, so the tree gives no way to list them starting from DIMETHYL.
        /// </summary>
        [CvName("Dimethyl:2H(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIMETHYL_2H_4_ = 199,
        
        [CvName("Ethanedithiol")]
        [Relationship("is_a", "UNIMOD", 0)]
        ETHANEDITHIOL = 200,
        
        /// <summary>
        /// Values 201 to 204 have no member. The "Delta:" entries give element counts in
        /// parentheses: "Delta:H(6)C(6)O(1)" rewrites to DELTA_H_6_C_6_O_1_, with each symbol and
        /// count between underscores. Every count here is positive, so the identifier keeps the
        /// full composition. DELTA_H_4_C_2_O_1_S_1_ at 327 is a case where it does not.
        /// </summary>
        [CvName("Delta:H(6)C(6)O(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DELTA_H_6_C_6_O_1_ = 205,
        
        [CvName("Delta:H(4)C(3)O(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DELTA_H_4_C_3_O_1_ = 206,
        
        [CvName("Delta:H(2)C(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DELTA_H_2_C_3_ = 207,
        
        [CvName("Delta:H(4)C(6)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DELTA_H_4_C_6_ = 208,
        
        [CvName("Delta:H(8)C(6)O(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DELTA_H_8_C_6_O_2_ = 209,
        
        [CvName("NEIAA")]
        [Relationship("is_a", "UNIMOD", 0)]
        NEIAA = 211,
        
        [CvName("NEIAA:2H(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        NEIAA_2H_5_ = 212,
        
        [CvName("ADP-Ribosyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        ADP_RIBOSYL = 213,
        
        [CvName("iTRAQ4plex")]
        [Relationship("is_a", "UNIMOD", 0)]
        ITRAQ4PLEX = 214,
        
        /// <summary>
        /// Values 215 to 242 have no member. Values from here up to 255 still fit in a byte, but
        /// the file goes on to 1846. Storage narrower than int therefore cannot hold every member,
        /// and the entries at 256 and 258 show where a narrowing cast lands.
        /// </summary>
        [CvName("IGBP")]
        [Relationship("is_a", "UNIMOD", 0)]
        IGBP = 243,
        
        /// <summary>
        /// Values 244 to 252 have no member. Together with DELTA_H_2_C_2_ (254) and DELTA_H_4_C_2_
        /// (255), this is the last group of values that fits in a byte. From DELTA_H_4_C_3_ (256)
        /// upward a byte field would wrap, or would throw OverflowException under a checked
        /// conversion.
        /// </summary>
        [CvName("Crotonaldehyde")]
        [Relationship("is_a", "UNIMOD", 0)]
        CROTONALDEHYDE = 253,
        
        [CvName("Delta:H(2)C(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DELTA_H_2_C_2_ = 254,
        
        [CvName("Delta:H(4)C(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DELTA_H_4_C_2_ = 255,
        
        /// <summary>
        /// Worked wrap: a variable holding DELTA_H_4_C_3_ (256), cast to byte in the default
        /// unchecked context, becomes 0, and casting that back to Unimod gives UNIMOD_ROOT_NODE. A
        /// constant cast such as (byte)Unimod.DELTA_H_4_C_3_ is rejected by the compiler instead,
        /// because constant conversions are checked at compile time.
        /// </summary>
        [CvName("Delta:H(4)C(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DELTA_H_4_C_3_ = 256,
        
        /// <summary>
        /// Value 257 has no member. Another wrap: 258 cast to byte at run time in an unchecked
        /// context is 258 - 256 = 2, which as a Unimod is AMIDATED, a different term. The count in
        /// this entry's name (1) is lower than LABEL_18O_2_'s (2), yet its value is 65 higher.
        /// </summary>
        [CvName("Label:18O(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_18O_1_ = 258,
        
        [CvName("Label:13C(6)15N(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_6_15N_2_ = 259,
        
        [CvName("Thiophospho")]
        [Relationship("is_a", "UNIMOD", 0)]
        THIOPHOSPHO = 260,
        
        [CvName("SPITC")]
        [Relationship("is_a", "UNIMOD", 0)]
        SPITC = 261,
        
        /// <summary>
        /// The value order of "Label:" entries does not follow element or count: 259 is
        /// LABEL_13C_6_15N_2_, 262 is LABEL_2H_3_, and 267 to 269 are further 13C and 15N labels.
        /// Values 263, 265 and 266 have no member.
        /// </summary>
        [CvName("Label:2H(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_2H_3_ = 262,
        
        [CvName("PET")]
        [Relationship("is_a", "UNIMOD", 0)]
        PET = 264,
        
        [CvName("Label:13C(6)15N(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_6_15N_4_ = 267,
        
        [CvName("Label:13C(5)15N(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_5_15N_1_ = 268,
        
        [CvName("Label:13C(9)15N(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_9_15N_1_ = 269,
        
        [CvName("Cytopiloyne")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYTOPILOYNE = 270,
        
        [CvName("Cytopiloyne+water")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYTOPILOYNE_WATER = 271,
        
        [CvName("CAF")]
        [Relationship("is_a", "UNIMOD", 0)]
        CAF = 272,
        
        /// <summary>
        /// The colon after a prefix follows the usual pattern: "Xlink:SSD" gives XLINK_SSD.
        /// "Xlink:" entries recur at 323, 324, 455, 456, 824, 825, 1020 to 1024, 1027, 1028 and
        /// 1789. None of them is linked to another in the tree, since each Relationship names only
        /// the root. Value 274 has no member.
        /// </summary>
        [CvName("Xlink:SSD")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLINK_SSD = 273,
        
        [CvName("Nitrosyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        NITROSYL = 275,
        
        [CvName("AEBS")]
        [Relationship("is_a", "UNIMOD", 0)]
        AEBS = 276,
        
        [CvName("Ethanolyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        ETHANOLYL = 278,
        
        [CvName("Ethyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        ETHYL = 280,
        
        [CvName("CoenzymeA")]
        [Relationship("is_a", "UNIMOD", 0)]
        COENZYMEA = 281,
        
        [CvName("Methyl:2H(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        METHYL_2H_2_ = 284,
        
        [CvName("SulfanilicAcid")]
        [Relationship("is_a", "UNIMOD", 0)]
        SULFANILICACID = 285,
        
        [CvName("SulfanilicAcid:13C(6)")]
        [Relationship("is_a", "UNIMOD", 0)]
        SULFANILICACID_13C_6_ = 286,
        
        [CvName("Trp->Oxolactone")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRP_OXOLACTONE = 288,
        
        [CvName("Biotin-PEO-Amine")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTIN_PEO_AMINE = 289,
        
        [CvName("Biotin-HPDP")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTIN_HPDP = 290,
        
        /// <summary>
        /// A two-letter element symbol is uppercased with the rest: "Delta:Hg(1)" gives
        /// DELTA_HG_1_. In the identifier, "HG" can no longer be told apart from H followed by G,
        /// so any parsing of element symbols has to work on the mixed-case CvName.
        /// </summary>
        [CvName("Delta:Hg(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DELTA_HG_1_ = 291,
        
        [CvName("IodoU-AMP")]
        [Relationship("is_a", "UNIMOD", 0)]
        IODOU_AMP = 292,
        
        [CvName("CAMthiopropanoyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        CAMTHIOPROPANOYL = 293,
        
        [CvName("IED-Biotin")]
        [Relationship("is_a", "UNIMOD", 0)]
        IED_BIOTIN = 294,
        
        /// <summary>
        /// The lowercase "d" prefix folds into the identifier: "dHex" gives DHEX. Compositions from
        /// 305 onward put it first, as in "dHex(1)Hex(3)HexNAc(4)". Earlier entries such as
        /// "HexNAc(1)dHex(1)" at 142 put it last. Values 296 and 297 have no member.
        /// </summary>
        [CvName("dHex")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX = 295,
        
        [CvName("Methyl:2H(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        METHYL_2H_3_ = 298,
        
        [CvName("Carboxy")]
        [Relationship("is_a", "UNIMOD", 0)]
        CARBOXY = 299,
        
        [CvName("Bromobimane")]
        [Relationship("is_a", "UNIMOD", 0)]
        BROMOBIMANE = 301,
        
        [CvName("Menadione")]
        [Relationship("is_a", "UNIMOD", 0)]
        MENADIONE = 302,
        
        [CvName("DeStreak")]
        [Relationship("is_a", "UNIMOD", 0)]
        DESTREAK = 303,
        
        /// <summary>
        /// Value 306 has no member; this entry is 305 and the next is 307. Trace:
        /// "dHex(1)Hex(3)HexNAc(4)" gives DHEX_1_HEX_3_HEXNAC_4_. The entries at 305, 307 and 308,
        /// and those at 309 to 311, differ only by the Hex count, and they are related by name
        /// only.
        /// </summary>
        [CvName("dHex(1)Hex(3)HexNAc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_4_ = 305,
        
        [CvName("dHex(1)Hex(4)HexNAc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_4_HEXNAC_4_ = 307,
        
        [CvName("dHex(1)Hex(5)HexNAc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_5_HEXNAC_4_ = 308,
        
        [CvName("Hex(3)HexNAc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_4_ = 309,
        
        [CvName("Hex(4)HexNAc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_HEXNAC_4_ = 310,
        
        [CvName("Hex(5)HexNAc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_5_HEXNAC_4_ = 311,
        
        [CvName("Cysteinyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYSTEINYL = 312,
        
        [CvName("Lys-loss")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_LOSS = 313,
        
        [CvName("Nmethylmaleimide")]
        [Relationship("is_a", "UNIMOD", 0)]
        NMETHYLMALEIMIDE = 314,
        
        [CvName("DimethylpyrroleAdduct")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIMETHYLPYRROLEADDUCT = 316,
        
        [CvName("Delta:H(2)C(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DELTA_H_2_C_5_ = 318,
        
        [CvName("Delta:H(2)C(3)O(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DELTA_H_2_C_3_O_1_ = 319,
        
        [CvName("Nethylmaleimide+water")]
        [Relationship("is_a", "UNIMOD", 0)]
        NETHYLMALEIMIDE_WATER = 320,
        
        [CvName("Xlink:B10621")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLINK_B10621 = 323,
        
        [CvName("Xlink:DTBPc")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLINK_DTBPC = 324,
        
        [CvName("FP-Biotin")]
        [Relationship("is_a", "UNIMOD", 0)]
        FP_BIOTIN = 325,
        
        /// <summary>
        /// Sign loss in a mixed composition: "Delta:H(4)C(2)O(-1)S(1)" gives
        /// DELTA_H_4_C_2_O_1_S_1_, so O(-1) and O(1) both produce "O_1_". Value 326 has no member
        /// (325 is FP_BIOTIN, 327 is this one), and 328 is empty as well.
        /// </summary>
        [CvName("Delta:H(4)C(2)O(-1)S(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DELTA_H_4_C_2_O_1_S_1_ = 327,
        
        [CvName("Methyl:2H(3)13C(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        METHYL_2H_3_13C_1_ = 329,
        
        [CvName("Dimethyl:2H(6)13C(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIMETHYL_2H_6_13C_2_ = 330,
        
        [CvName("Thiophos-S-S-biotin")]
        [Relationship("is_a", "UNIMOD", 0)]
        THIOPHOS_S_S_BIOTIN = 332,
        
        [CvName("Can-FP-biotin")]
        [Relationship("is_a", "UNIMOD", 0)]
        CAN_FP_BIOTIN = 333,
        
        /// <summary>
        /// A plus sign becomes an underscore like other punctuation: "HNE+Delta:H(2)" gives
        /// HNE_DELTA_H_2_. The CvName "HNE-Delta:H(2)O" at 720 has a hyphen in that position and
        /// still gives HNE_DELTA_H_2_O, so "+" and "-" there cannot be told apart from identifiers.
        /// Values 334 and 336 have no member.
        /// </summary>
        [CvName("HNE+Delta:H(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HNE_DELTA_H_2_ = 335,
        
        [CvName("Methylamine")]
        [Relationship("is_a", "UNIMOD", 0)]
        METHYLAMINE = 337,
        
        [CvName("Bromo")]
        [Relationship("is_a", "UNIMOD", 0)]
        BROMO = 340,
        
        [CvName("Amino")]
        [Relationship("is_a", "UNIMOD", 0)]
        AMINO = 342,
        
        [CvName("Argbiotinhydrazide")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARGBIOTINHYDRAZIDE = 343,
        
        /// <summary>
        /// Arrow names fold both sides into one identifier: "Arg-&gt;GluSA" gives ARG_GLUSA, so the
        /// capital S and A at the end no longer mark a word boundary. The single-residue entries
        /// from 540 onward use the same "A-&gt;B" pattern.
        /// </summary>
        [CvName("Arg->GluSA")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG_GLUSA = 344,
        
        [CvName("Trioxidation")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRIOXIDATION = 345,
        
        [CvName("His->Asn")]
        [Relationship("is_a", "UNIMOD", 0)]
        HIS_ASN = 348,
        
        [CvName("His->Asp")]
        [Relationship("is_a", "UNIMOD", 0)]
        HIS_ASP = 349,
        
        [CvName("Trp->Hydroxykynurenin")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRP_HYDROXYKYNURENIN = 350,
        
        [CvName("Trp->Kynurenin")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRP_KYNURENIN = 351,
        
        [CvName("Lys->Allysine")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_ALLYSINE = 352,
        
        [CvName("Lysbiotinhydrazide")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYSBIOTINHYDRAZIDE = 353,
        
        [CvName("Nitro")]
        [Relationship("is_a", "UNIMOD", 0)]
        NITRO = 354,
        
        /// <summary>
        /// This CvName is all lowercase, "probiotinhydrazide", unlike its neighbours
        /// "Lysbiotinhydrazide" (353) and "Thrbiotinhydrazide" (361). The uppercase identifiers
        /// hide that difference, so a case-sensitive comparison against CvName text must use the
        /// lowercase spelling stored here. Values 355 and 356 have no member.
        /// </summary>
        [CvName("probiotinhydrazide")]
        [Relationship("is_a", "UNIMOD", 0)]
        PROBIOTINHYDRAZIDE = 357,
        
        [CvName("Pro->pyro-Glu")]
        [Relationship("is_a", "UNIMOD", 0)]
        PRO_PYRO_GLU = 359,
        
        [CvName("Pro->Pyrrolidinone")]
        [Relationship("is_a", "UNIMOD", 0)]
        PRO_PYRROLIDINONE = 360,
        
        [CvName("Thrbiotinhydrazide")]
        [Relationship("is_a", "UNIMOD", 0)]
        THRBIOTINHYDRAZIDE = 361,
        
        [CvName("Diisopropylphosphate")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIISOPROPYLPHOSPHATE = 362,
        
        [CvName("Isopropylphospho")]
        [Relationship("is_a", "UNIMOD", 0)]
        ISOPROPYLPHOSPHO = 363,
        
        [CvName("ICPL:13C(6)")]
        [Relationship("is_a", "UNIMOD", 0)]
        ICPL_13C_6_ = 364,
        
        [CvName("ICPL")]
        [Relationship("is_a", "UNIMOD", 0)]
        ICPL = 365,
        
        /// <summary>
        /// Labelled form of DEAMIDATED (7). Trace: "Deamidated:18O(1)" gives DEAMIDATED_18O_1_.
        /// Value 367 has no member, and 370 and 373 are empty in the run that follows.
        /// </summary>
        [CvName("Deamidated:18O(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DEAMIDATED_18O_1_ = 366,
        
        [CvName("Cys->Dha")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_DHA = 368,
        
        [CvName("Pro->Pyrrolidone")]
        [Relationship("is_a", "UNIMOD", 0)]
        PRO_PYRROLIDONE = 369,
        
        [CvName("HMVK")]
        [Relationship("is_a", "UNIMOD", 0)]
        HMVK = 371,
        
        [CvName("Arg->Orn")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG_ORN = 372,
        
        [CvName("Dehydro")]
        [Relationship("is_a", "UNIMOD", 0)]
        DEHYDRO = 374,
        
        [CvName("Diphthamide")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIPHTHAMIDE = 375,
        
        [CvName("Hydroxyfarnesyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        HYDROXYFARNESYL = 376,
        
        [CvName("Diacylglycerol")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIACYLGLYCEROL = 377,
        
        [CvName("Carboxyethyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        CARBOXYETHYL = 378,
        
        [CvName("Hypusine")]
        [Relationship("is_a", "UNIMOD", 0)]
        HYPUSINE = 379,
        
        [CvName("Retinylidene")]
        [Relationship("is_a", "UNIMOD", 0)]
        RETINYLIDENE = 380,
        
        [CvName("Lys->AminoadipicAcid")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_AMINOADIPICACID = 381,
        
        [CvName("Cys->PyruvicAcid")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_PYRUVICACID = 382,
        
        [CvName("Ammonia-loss")]
        [Relationship("is_a", "UNIMOD", 0)]
        AMMONIA_LOSS = 385,
        
        [CvName("Phycocyanobilin")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHYCOCYANOBILIN = 387,
        
        [CvName("Phycoerythrobilin")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHYCOERYTHROBILIN = 388,
        
        [CvName("Phytochromobilin")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHYTOCHROMOBILIN = 389,
        
        [CvName("Heme")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEME = 390,
        
        [CvName("Molybdopterin")]
        [Relationship("is_a", "UNIMOD", 0)]
        MOLYBDOPTERIN = 391,
        
        [CvName("Quinone")]
        [Relationship("is_a", "UNIMOD", 0)]
        QUINONE = 392,
        
        [CvName("Glucosylgalactosyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLUCOSYLGALACTOSYL = 393,
        
        [CvName("GPIanchor")]
        [Relationship("is_a", "UNIMOD", 0)]
        GPIANCHOR = 394,
        
        /// <summary>
        /// A long CamelCase CvName collapses into one uppercase run: "PhosphoribosyldephosphoCoA"
        /// becomes PHOSPHORIBOSYLDEPHOSPHOCOA, with no underscore because the name has no
        /// punctuation. Between 381 and 407, values 383, 384, 386, 399, 404 and 406 have no member.
        /// </summary>
        [CvName("PhosphoribosyldephosphoCoA")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHOSPHORIBOSYLDEPHOSPHOCOA = 395,
        
        [CvName("GlycerylPE")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLYCERYLPE = 396,
        
        [CvName("Triiodothyronine")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRIIODOTHYRONINE = 397,
        
        [CvName("Thyroxine")]
        [Relationship("is_a", "UNIMOD", 0)]
        THYROXINE = 398,
        
        [CvName("Tyr->Dha")]
        [Relationship("is_a", "UNIMOD", 0)]
        TYR_DHA = 400,
        
        [CvName("Didehydro")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIDEHYDRO = 401,
        
        [CvName("Cys->Oxoalanine")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_OXOALANINE = 402,
        
        [CvName("Ser->LacticAcid")]
        [Relationship("is_a", "UNIMOD", 0)]
        SER_LACTICACID = 403,
        
        [CvName("Phosphoadenosine")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHOSPHOADENOSINE = 405,
        
        [CvName("Hydroxycinnamyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        HYDROXYCINNAMYL = 407,
        
        [CvName("Glycosyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLYCOSYL = 408,
        
        [CvName("FMNH")]
        [Relationship("is_a", "UNIMOD", 0)]
        FMNH = 409,
        
        [CvName("Archaeol")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARCHAEOL = 410,
        
        [CvName("Phenylisocyanate")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHENYLISOCYANATE = 411,
        
        [CvName("Phenylisocyanate:2H(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHENYLISOCYANATE_2H_5_ = 412,
        
        [CvName("Phosphoguanosine")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHOSPHOGUANOSINE = 413,
        
        [CvName("Hydroxymethyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        HYDROXYMETHYL = 414,
        
        /// <summary>
        /// Trace: in "MolybdopterinGD+Delta:S(-1)Se(1)", "+" becomes "_", ":" becomes "_", "(-"
        /// becomes "_", ")" becomes "_", "(" becomes "_" and the final ")" becomes "_", giving
        /// MOLYBDOPTERINGD_DELTA_S_1_SE_1_. The base MOLYBDOPTERINGD is declared later, at 424,
        /// while this combined form is 415. A base term is therefore not always declared before its
        /// combined forms.
        /// </summary>
        [CvName("MolybdopterinGD+Delta:S(-1)Se(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        MOLYBDOPTERINGD_DELTA_S_1_SE_1_ = 415,
        
        [CvName("Dipyrrolylmethanemethyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIPYRROLYLMETHANEMETHYL = 416,
        
        [CvName("PhosphoUridine")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHOSPHOURIDINE = 417,
        
        [CvName("Glycerophospho")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLYCEROPHOSPHO = 419,
        
        /// <summary>
        /// The arrow rewrite applies between longer names too, not only residue codes:
        /// "Carboxy-&gt;Thiocarboxy" gives CARBOXY_THIOCARBOXY. Value 418 has no member.
        /// </summary>
        [CvName("Carboxy->Thiocarboxy")]
        [Relationship("is_a", "UNIMOD", 0)]
        CARBOXY_THIOCARBOXY = 420,
        
        [CvName("Sulfide")]
        [Relationship("is_a", "UNIMOD", 0)]
        SULFIDE = 421,
        
        [CvName("PyruvicAcidIminyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        PYRUVICACIDIMINYL = 422,
        
        [CvName("Delta:Se(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DELTA_SE_1_ = 423,
        
        [CvName("MolybdopterinGD")]
        [Relationship("is_a", "UNIMOD", 0)]
        MOLYBDOPTERINGD = 424,
        
        [CvName("Dioxidation")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIOXIDATION = 425,
        
        [CvName("Octanoyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        OCTANOYL = 426,
        
        [CvName("PhosphoHexNAc")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHOSPHOHEXNAC = 428,
        
        [CvName("PhosphoHex")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHOSPHOHEX = 429,
        
        [CvName("Palmitoleyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        PALMITOLEYL = 431,
        
        [CvName("Cholesterol")]
        [Relationship("is_a", "UNIMOD", 0)]
        CHOLESTEROL = 432,
        
        [CvName("Didehydroretinylidene")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIDEHYDRORETINYLIDENE = 433,
        
        [CvName("CHDH")]
        [Relationship("is_a", "UNIMOD", 0)]
        CHDH = 434,
        
        [CvName("Methylpyrroline")]
        [Relationship("is_a", "UNIMOD", 0)]
        METHYLPYRROLINE = 435,
        
        [CvName("Hydroxyheme")]
        [Relationship("is_a", "UNIMOD", 0)]
        HYDROXYHEME = 436,
        
        [CvName("MicrocinC7")]
        [Relationship("is_a", "UNIMOD", 0)]
        MICROCINC7 = 437,
        
        [CvName("Cyano")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYANO = 438,
        
        [CvName("Diironsubcluster")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIIRONSUBCLUSTER = 439,
        
        [CvName("Amidino")]
        [Relationship("is_a", "UNIMOD", 0)]
        AMIDINO = 440,
        
        [CvName("FMN")]
        [Relationship("is_a", "UNIMOD", 0)]
        FMN = 442,
        
        [CvName("FMNC")]
        [Relationship("is_a", "UNIMOD", 0)]
        FMNC = 443,
        
        [CvName("CuSMo")]
        [Relationship("is_a", "UNIMOD", 0)]
        CUSMO = 444,
        
        [CvName("Hydroxytrimethyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        HYDROXYTRIMETHYL = 445,
        
        [CvName("Deoxy")]
        [Relationship("is_a", "UNIMOD", 0)]
        DEOXY = 447,
        
        [CvName("Microcin")]
        [Relationship("is_a", "UNIMOD", 0)]
        MICROCIN = 448,
        
        [CvName("Decanoyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        DECANOYL = 449,
        
        /// <summary>
        /// The single word "Glu" gives GLU, which also appears as a segment in arrow identifiers
        /// such as GLU_PYRO_GLU (27) and ASP_GLU (558). Searching identifiers for "GLU" as a
        /// substring matches far more than this member; comparing whole Enum names or CvName text
        /// avoids that.
        /// </summary>
        [CvName("Glu")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLU = 450,
        
        [CvName("GluGlu")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLUGLU = 451,
        
        [CvName("GluGluGlu")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLUGLUGLU = 452,
        
        /// <summary>
        /// Repeated words in a CvName without punctuation give one unbroken identifier:
        /// "GluGluGluGlu" becomes GLUGLUGLUGLU. The repeat count shows only in its length. GLU
        /// (450) through this entry (453) take consecutive values.
        /// </summary>
        [CvName("GluGluGluGlu")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLUGLUGLUGLU = 453,
        
        [CvName("HexN")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEXN = 454,
        
        [CvName("Xlink:DMP-s")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLINK_DMP_S = 455,
        
        [CvName("Xlink:DMP")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLINK_DMP = 456,
        
        [CvName("NDA")]
        [Relationship("is_a", "UNIMOD", 0)]
        NDA = 457,
        
        /// <summary>
        /// Values 458 to 463 have no member. The base SPITC is at 261, so this labelled form lies
        /// 203 values later. Values 465 to 471 are empty too, up to AEC_MAEC at 472.
        /// </summary>
        [CvName("SPITC:13C(6)")]
        [Relationship("is_a", "UNIMOD", 0)]
        SPITC_13C_6_ = 464,
        
        [CvName("AEC-MAEC")]
        [Relationship("is_a", "UNIMOD", 0)]
        AEC_MAEC = 472,
        
        [CvName("TMAB")]
        [Relationship("is_a", "UNIMOD", 0)]
        TMAB = 476,
        
        [CvName("TMAB:2H(9)")]
        [Relationship("is_a", "UNIMOD", 0)]
        TMAB_2H_9_ = 477,
        
        [CvName("FTC")]
        [Relationship("is_a", "UNIMOD", 0)]
        FTC = 478,
        
        /// <summary>
        /// Values 479 and 480 have no member. "Label:2H(4)" gives LABEL_2H_4_. Its combined forms
        /// LABEL_2H_4_ACETYL (834) and LABEL_2H_4_GG (853) have no underscore pair at the join,
        /// because ")+" rewrites to a single "_" before the next name.
        /// </summary>
        [CvName("Label:2H(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_2H_4_ = 481,
        
        [CvName("DHP")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHP = 488,
        
        [CvName("Hep")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEP = 490,
        
        [CvName("BADGE")]
        [Relationship("is_a", "UNIMOD", 0)]
        BADGE = 493,
        
        [CvName("CyDye-Cy3")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYDYE_CY3 = 494,
        
        [CvName("CyDye-Cy5")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYDYE_CY5 = 495,
        
        [CvName("BHTOH")]
        [Relationship("is_a", "UNIMOD", 0)]
        BHTOH = 498,
        
        [CvName("IGBP:13C(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        IGBP_13C_2_ = 499,
        
        [CvName("Nmethylmaleimide+water")]
        [Relationship("is_a", "UNIMOD", 0)]
        NMETHYLMALEIMIDE_WATER = 500,
        
        [CvName("PyMIC")]
        [Relationship("is_a", "UNIMOD", 0)]
        PYMIC = 501,
        
        [CvName("LG-lactam-K")]
        [Relationship("is_a", "UNIMOD", 0)]
        LG_LACTAM_K = 503,
        
        [CvName("LG-Hlactam-K")]
        [Relationship("is_a", "UNIMOD", 0)]
        LG_HLACTAM_K = 504,
        
        [CvName("LG-lactam-R")]
        [Relationship("is_a", "UNIMOD", 0)]
        LG_LACTAM_R = 505,
        
        [CvName("LG-Hlactam-R")]
        [Relationship("is_a", "UNIMOD", 0)]
        LG_HLACTAM_R = 506,
        
        [CvName("Dimethyl:2H(4)13C(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIMETHYL_2H_4_13C_2_ = 510,
        
        /// <summary>
        /// Value 511 has no member. "Hex(2)" gives HEX_2_, while HEX_3_ is 144 and HEX_4_ and
        /// HEX_5_ come much later, at 1448 and 1590. Even the simplest counting series is scattered
        /// over the range.
        /// </summary>
        [CvName("Hex(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_ = 512,
        
        [CvName("C8-QAT")]
        [Relationship("is_a", "UNIMOD", 0)]
        C8_QAT = 513,
        
        [CvName("PropylNAGthiazoline")]
        [Relationship("is_a", "UNIMOD", 0)]
        PROPYLNAGTHIAZOLINE = 514,
        
        [CvName("FNEM")]
        [Relationship("is_a", "UNIMOD", 0)]
        FNEM = 515,
        
        [CvName("Diethyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIETHYL = 518,
        
        [CvName("BisANS")]
        [Relationship("is_a", "UNIMOD", 0)]
        BISANS = 519,
        
        [CvName("Piperidine")]
        [Relationship("is_a", "UNIMOD", 0)]
        PIPERIDINE = 520,
        
        [CvName("Maleimide-PEO2-Biotin")]
        [Relationship("is_a", "UNIMOD", 0)]
        MALEIMIDE_PEO2_BIOTIN = 522,
        
        [CvName("Sulfo-NHS-LC-LC-Biotin")]
        [Relationship("is_a", "UNIMOD", 0)]
        SULFO_NHS_LC_LC_BIOTIN = 523,
        
        /// <summary>
        /// Underscores already in a CvName pass through unchanged, so this CvName and its
        /// identifier are the same text. A name with no trailing ")" gets no trailing underscore,
        /// which is why this identifier ends in "2" while LABEL_13C_6_ ends in "_". Value 524 has
        /// no member.
        /// </summary>
        [CvName("CLIP_TRAQ_2")]
        [Relationship("is_a", "UNIMOD", 0)]
        CLIP_TRAQ_2 = 525,
        
        [CvName("Dethiomethyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        DETHIOMETHYL = 526,
        
        /// <summary>
        /// Trace: "Methyl+Deamidated" gives METHYL_DEAMIDATED. METHYL (34) + DEAMIDATED (7) = 41 is
        /// HEX, and 34 | 7 = 39 is METHYLTHIO, so neither sum nor OR reaches this combined member,
        /// 528. Value 527 has no member.
        /// </summary>
        [CvName("Methyl+Deamidated")]
        [Relationship("is_a", "UNIMOD", 0)]
        METHYL_DEAMIDATED = 528,
        
        [CvName("Delta:H(5)C(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DELTA_H_5_C_2_ = 529,
        
        [CvName("Cation:K")]
        [Relationship("is_a", "UNIMOD", 0)]
        CATION_K = 530,
        
        /// <summary>
        /// Square brackets rewrite like parentheses. In "Cation:Cu[I]", ":" becomes "_", "["
        /// becomes "_" and the final "]" becomes a trailing "_", giving CATION_CU_I_. The bracket
        /// shape is lost, so printing the name as written needs the CvName.
        /// </summary>
        [CvName("Cation:Cu[I]")]
        [Relationship("is_a", "UNIMOD", 0)]
        CATION_CU_I_ = 531,
        
        [CvName("iTRAQ4plex114")]
        [Relationship("is_a", "UNIMOD", 0)]
        ITRAQ4PLEX114 = 532,
        
        [CvName("iTRAQ4plex115")]
        [Relationship("is_a", "UNIMOD", 0)]
        ITRAQ4PLEX115 = 533,
        
        [CvName("Dibromo")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIBROMO = 534,
        
        [CvName("LRGG")]
        [Relationship("is_a", "UNIMOD", 0)]
        LRGG = 535,
        
        [CvName("CLIP_TRAQ_3")]
        [Relationship("is_a", "UNIMOD", 0)]
        CLIP_TRAQ_3 = 536,
        
        [CvName("CLIP_TRAQ_4")]
        [Relationship("is_a", "UNIMOD", 0)]
        CLIP_TRAQ_4 = 537,
        
        [CvName("Biotin:Cayman-10141")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTIN_CAYMAN_10141 = 538,
        
        [CvName("Biotin:Cayman-10013")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTIN_CAYMAN_10013 = 539,
        
        /// <summary>
        /// Start of the single-residue entries written "From-&gt;To"; "Ala-&gt;Ser" gives ALA_SER.
        /// This first band covers 540 to 683, with holes at 579, 583, 586, 587, 591 to 593 and 612.
        /// A second band of the same kind starts at ALA_CYS (1044), so entries from one residue are
        /// split across two value ranges.
        /// </summary>
        [CvName("Ala->Ser")]
        [Relationship("is_a", "UNIMOD", 0)]
        ALA_SER = 540,
        
        [CvName("Ala->Thr")]
        [Relationship("is_a", "UNIMOD", 0)]
        ALA_THR = 541,
        
        [CvName("Ala->Asp")]
        [Relationship("is_a", "UNIMOD", 0)]
        ALA_ASP = 542,
        
        [CvName("Ala->Pro")]
        [Relationship("is_a", "UNIMOD", 0)]
        ALA_PRO = 543,
        
        [CvName("Ala->Gly")]
        [Relationship("is_a", "UNIMOD", 0)]
        ALA_GLY = 544,
        
        [CvName("Ala->Glu")]
        [Relationship("is_a", "UNIMOD", 0)]
        ALA_GLU = 545,
        
        [CvName("Ala->Val")]
        [Relationship("is_a", "UNIMOD", 0)]
        ALA_VAL = 546,
        
        [CvName("Cys->Phe")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_PHE = 547,
        
        [CvName("Cys->Ser")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_SER = 548,
        
        [CvName("Cys->Trp")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_TRP = 549,
        
        [CvName("Cys->Tyr")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_TYR = 550,
        
        [CvName("Cys->Arg")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_ARG = 551,
        
        [CvName("Cys->Gly")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_GLY = 552,
        
        [CvName("Asp->Ala")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASP_ALA = 553,
        
        [CvName("Asp->His")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASP_HIS = 554,
        
        [CvName("Asp->Asn")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASP_ASN = 555,
        
        [CvName("Asp->Gly")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASP_GLY = 556,
        
        [CvName("Asp->Tyr")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASP_TYR = 557,
        
        [CvName("Asp->Glu")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASP_GLU = 558,
        
        [CvName("Asp->Val")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASP_VAL = 559,
        
        [CvName("Glu->Ala")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLU_ALA = 560,
        
        [CvName("Glu->Gln")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLU_GLN = 561,
        
        [CvName("Glu->Asp")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLU_ASP = 562,
        
        [CvName("Glu->Lys")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLU_LYS = 563,
        
        [CvName("Glu->Gly")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLU_GLY = 564,
        
        [CvName("Glu->Val")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLU_VAL = 565,
        
        [CvName("Phe->Ser")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHE_SER = 566,
        
        [CvName("Phe->Cys")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHE_CYS = 567,
        
        [CvName("Phe->Xle")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHE_XLE = 568,
        
        [CvName("Phe->Tyr")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHE_TYR = 569,
        
        [CvName("Phe->Val")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHE_VAL = 570,
        
        [CvName("Gly->Ala")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLY_ALA = 571,
        
        [CvName("Gly->Ser")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLY_SER = 572,
        
        [CvName("Gly->Trp")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLY_TRP = 573,
        
        [CvName("Gly->Glu")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLY_GLU = 574,
        
        [CvName("Gly->Val")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLY_VAL = 575,
        
        [CvName("Gly->Asp")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLY_ASP = 576,
        
        [CvName("Gly->Cys")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLY_CYS = 577,
        
        [CvName("Gly->Arg")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLY_ARG = 578,
        
        /// <summary>
        /// Value 579 has no member; the hole sits between the last "Gly-&gt;" entry (578) and this
        /// first "His-&gt;" entry. Within the band, each source residue's entries are grouped
        /// together, but the second band repeats the source residues: HIS_ALA, for instance, is
        /// 1113.
        /// </summary>
        [CvName("His->Pro")]
        [Relationship("is_a", "UNIMOD", 0)]
        HIS_PRO = 580,
        
        [CvName("His->Tyr")]
        [Relationship("is_a", "UNIMOD", 0)]
        HIS_TYR = 581,
        
        [CvName("His->Gln")]
        [Relationship("is_a", "UNIMOD", 0)]
        HIS_GLN = 582,
        
        /// <summary>
        /// Value 583 has no member, between HIS_GLN (582) and HIS_ARG (584), and 586 and 587 are
        /// empty after HIS_XLE (585). "Xle" is a residue code in the CvName like the others and is
        /// uppercased to XLE.
        /// </summary>
        [CvName("His->Arg")]
        [Relationship("is_a", "UNIMOD", 0)]
        HIS_ARG = 584,
        
        [CvName("His->Xle")]
        [Relationship("is_a", "UNIMOD", 0)]
        HIS_XLE = 585,
        
        [CvName("Xle->Thr")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLE_THR = 588,
        
        [CvName("Xle->Asn")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLE_ASN = 589,
        
        [CvName("Xle->Lys")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLE_LYS = 590,
        
        /// <summary>
        /// Values 591 to 593 have no member, between XLE_LYS (590) and LYS_THR (594). The
        /// "Lys-&gt;" entries here are followed by "Lys-&gt;Xle" (600), and "Xle-&gt;" entries
        /// resume from 601, so source residues interleave even within one band.
        /// </summary>
        [CvName("Lys->Thr")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_THR = 594,
        
        [CvName("Lys->Asn")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_ASN = 595,
        
        [CvName("Lys->Glu")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_GLU = 596,
        
        [CvName("Lys->Gln")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_GLN = 597,
        
        [CvName("Lys->Met")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_MET = 598,
        
        [CvName("Lys->Arg")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_ARG = 599,
        
        [CvName("Lys->Xle")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_XLE = 600,
        
        [CvName("Xle->Ser")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLE_SER = 601,
        
        [CvName("Xle->Phe")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLE_PHE = 602,
        
        [CvName("Xle->Trp")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLE_TRP = 603,
        
        [CvName("Xle->Pro")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLE_PRO = 604,
        
        [CvName("Xle->Val")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLE_VAL = 605,
        
        [CvName("Xle->His")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLE_HIS = 606,
        
        [CvName("Xle->Gln")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLE_GLN = 607,
        
        [CvName("Xle->Met")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLE_MET = 608,
        
        [CvName("Xle->Arg")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLE_ARG = 609,
        
        [CvName("Met->Thr")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_THR = 610,
        
        [CvName("Met->Arg")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_ARG = 611,
        
        /// <summary>
        /// Value 612 has no member, between MET_ARG (611) and MET_LYS (613). This band ends after
        /// TYR_CYS at 683. Later names such as "Lys-&gt;CamCys" (903) and "Leu-&gt;MetOx" (905) use
        /// the same arrow pattern with longer residue names.
        /// </summary>
        [CvName("Met->Lys")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_LYS = 613,
        
        [CvName("Met->Xle")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_XLE = 614,
        
        [CvName("Met->Val")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_VAL = 615,
        
        [CvName("Asn->Ser")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASN_SER = 616,
        
        [CvName("Asn->Thr")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASN_THR = 617,
        
        [CvName("Asn->Lys")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASN_LYS = 618,
        
        [CvName("Asn->Tyr")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASN_TYR = 619,
        
        [CvName("Asn->His")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASN_HIS = 620,
        
        [CvName("Asn->Asp")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASN_ASP = 621,
        
        [CvName("Asn->Xle")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASN_XLE = 622,
        
        [CvName("Pro->Ser")]
        [Relationship("is_a", "UNIMOD", 0)]
        PRO_SER = 623,
        
        [CvName("Pro->Ala")]
        [Relationship("is_a", "UNIMOD", 0)]
        PRO_ALA = 624,
        
        [CvName("Pro->His")]
        [Relationship("is_a", "UNIMOD", 0)]
        PRO_HIS = 625,
        
        [CvName("Pro->Gln")]
        [Relationship("is_a", "UNIMOD", 0)]
        PRO_GLN = 626,
        
        [CvName("Pro->Thr")]
        [Relationship("is_a", "UNIMOD", 0)]
        PRO_THR = 627,
        
        [CvName("Pro->Arg")]
        [Relationship("is_a", "UNIMOD", 0)]
        PRO_ARG = 628,
        
        [CvName("Pro->Xle")]
        [Relationship("is_a", "UNIMOD", 0)]
        PRO_XLE = 629,
        
        [CvName("Gln->Pro")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLN_PRO = 630,
        
        [CvName("Gln->Lys")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLN_LYS = 631,
        
        [CvName("Gln->Glu")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLN_GLU = 632,
        
        [CvName("Gln->His")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLN_HIS = 633,
        
        [CvName("Gln->Arg")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLN_ARG = 634,
        
        [CvName("Gln->Xle")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLN_XLE = 635,
        
        [CvName("Arg->Ser")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG_SER = 636,
        
        [CvName("Arg->Trp")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG_TRP = 637,
        
        [CvName("Arg->Thr")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG_THR = 638,
        
        [CvName("Arg->Pro")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG_PRO = 639,
        
        [CvName("Arg->Lys")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG_LYS = 640,
        
        [CvName("Arg->His")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG_HIS = 641,
        
        [CvName("Arg->Gln")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG_GLN = 642,
        
        [CvName("Arg->Met")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG_MET = 643,
        
        [CvName("Arg->Cys")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG_CYS = 644,
        
        [CvName("Arg->Xle")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG_XLE = 645,
        
        [CvName("Arg->Gly")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG_GLY = 646,
        
        [CvName("Ser->Phe")]
        [Relationship("is_a", "UNIMOD", 0)]
        SER_PHE = 647,
        
        [CvName("Ser->Ala")]
        [Relationship("is_a", "UNIMOD", 0)]
        SER_ALA = 648,
        
        [CvName("Ser->Trp")]
        [Relationship("is_a", "UNIMOD", 0)]
        SER_TRP = 649,
        
        [CvName("Ser->Thr")]
        [Relationship("is_a", "UNIMOD", 0)]
        SER_THR = 650,
        
        [CvName("Ser->Asn")]
        [Relationship("is_a", "UNIMOD", 0)]
        SER_ASN = 651,
        
        [CvName("Ser->Pro")]
        [Relationship("is_a", "UNIMOD", 0)]
        SER_PRO = 652,
        
        [CvName("Ser->Tyr")]
        [Relationship("is_a", "UNIMOD", 0)]
        SER_TYR = 653,
        
        [CvName("Ser->Cys")]
        [Relationship("is_a", "UNIMOD", 0)]
        SER_CYS = 654,
        
        [CvName("Ser->Arg")]
        [Relationship("is_a", "UNIMOD", 0)]
        SER_ARG = 655,
        
        [CvName("Ser->Xle")]
        [Relationship("is_a", "UNIMOD", 0)]
        SER_XLE = 656,
        
        [CvName("Ser->Gly")]
        [Relationship("is_a", "UNIMOD", 0)]
        SER_GLY = 657,
        
        [CvName("Thr->Ser")]
        [Relationship("is_a", "UNIMOD", 0)]
        THR_SER = 658,
        
        [CvName("Thr->Ala")]
        [Relationship("is_a", "UNIMOD", 0)]
        THR_ALA = 659,
        
        [CvName("Thr->Asn")]
        [Relationship("is_a", "UNIMOD", 0)]
        THR_ASN = 660,
        
        [CvName("Thr->Lys")]
        [Relationship("is_a", "UNIMOD", 0)]
        THR_LYS = 661,
        
        [CvName("Thr->Pro")]
        [Relationship("is_a", "UNIMOD", 0)]
        THR_PRO = 662,
        
        [CvName("Thr->Met")]
        [Relationship("is_a", "UNIMOD", 0)]
        THR_MET = 663,
        
        [CvName("Thr->Xle")]
        [Relationship("is_a", "UNIMOD", 0)]
        THR_XLE = 664,
        
        [CvName("Thr->Arg")]
        [Relationship("is_a", "UNIMOD", 0)]
        THR_ARG = 665,
        
        [CvName("Val->Phe")]
        [Relationship("is_a", "UNIMOD", 0)]
        VAL_PHE = 666,
        
        [CvName("Val->Ala")]
        [Relationship("is_a", "UNIMOD", 0)]
        VAL_ALA = 667,
        
        [CvName("Val->Glu")]
        [Relationship("is_a", "UNIMOD", 0)]
        VAL_GLU = 668,
        
        [CvName("Val->Met")]
        [Relationship("is_a", "UNIMOD", 0)]
        VAL_MET = 669,
        
        [CvName("Val->Asp")]
        [Relationship("is_a", "UNIMOD", 0)]
        VAL_ASP = 670,
        
        [CvName("Val->Xle")]
        [Relationship("is_a", "UNIMOD", 0)]
        VAL_XLE = 671,
        
        [CvName("Val->Gly")]
        [Relationship("is_a", "UNIMOD", 0)]
        VAL_GLY = 672,
        
        [CvName("Trp->Ser")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRP_SER = 673,
        
        [CvName("Trp->Cys")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRP_CYS = 674,
        
        [CvName("Trp->Arg")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRP_ARG = 675,
        
        [CvName("Trp->Gly")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRP_GLY = 676,
        
        [CvName("Trp->Xle")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRP_XLE = 677,
        
        [CvName("Tyr->Phe")]
        [Relationship("is_a", "UNIMOD", 0)]
        TYR_PHE = 678,
        
        [CvName("Tyr->Ser")]
        [Relationship("is_a", "UNIMOD", 0)]
        TYR_SER = 679,
        
        [CvName("Tyr->Asn")]
        [Relationship("is_a", "UNIMOD", 0)]
        TYR_ASN = 680,
        
        [CvName("Tyr->His")]
        [Relationship("is_a", "UNIMOD", 0)]
        TYR_HIS = 681,
        
        [CvName("Tyr->Asp")]
        [Relationship("is_a", "UNIMOD", 0)]
        TYR_ASP = 682,
        
        [CvName("Tyr->Cys")]
        [Relationship("is_a", "UNIMOD", 0)]
        TYR_CYS = 683,
        
        [CvName("BDMAPP")]
        [Relationship("is_a", "UNIMOD", 0)]
        BDMAPP = 684,
        
        [CvName("NA-LNO2")]
        [Relationship("is_a", "UNIMOD", 0)]
        NA_LNO2 = 685,
        
        [CvName("NA-OA-NO2")]
        [Relationship("is_a", "UNIMOD", 0)]
        NA_OA_NO2 = 686,
        
        [CvName("ICPL:2H(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        ICPL_2H_4_ = 687,
        
        /// <summary>
        /// Values 688 to 694 have no member. Trace: "Label:13C(6)15N(1)" gives LABEL_13C_6_15N_1_.
        /// The ")" directly before "15N" turns into one underscore, so the two isotope counts stay
        /// separate in the identifier.
        /// </summary>
        [CvName("Label:13C(6)15N(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_6_15N_1_ = 695,
        
        [CvName("Label:2H(9)13C(6)15N(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_2H_9_13C_6_15N_2_ = 696,
        
        [CvName("NIC")]
        [Relationship("is_a", "UNIMOD", 0)]
        NIC = 697,
        
        [CvName("dNIC")]
        [Relationship("is_a", "UNIMOD", 0)]
        DNIC = 698,
        
        /// <summary>
        /// Values 699 to 719 have no member. Unlike most "Delta" names, this CvName ends in a
        /// letter ("...H(2)O"), so the identifier ends in "O" with no trailing underscore.
        /// HNE_DELTA_H_2_ at 335, whose name ends in ")", does end in "_".
        /// </summary>
        [CvName("HNE-Delta:H(2)O")]
        [Relationship("is_a", "UNIMOD", 0)]
        HNE_DELTA_H_2_O = 720,
        
        /// <summary>
        /// A leading digit forces the underscore prefix: "4-ONE" gets "_" added and its "-" becomes
        /// "_", giving _4_ONE. Value 722 has no member.
        /// </summary>
        [CvName("4-ONE")]
        [Relationship("is_a", "UNIMOD", 0)]
        _4_ONE = 721,
        
        [CvName("O-Dimethylphosphate")]
        [Relationship("is_a", "UNIMOD", 0)]
        O_DIMETHYLPHOSPHATE = 723,
        
        [CvName("O-Methylphosphate")]
        [Relationship("is_a", "UNIMOD", 0)]
        O_METHYLPHOSPHATE = 724,
        
        [CvName("Diethylphosphate")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIETHYLPHOSPHATE = 725,
        
        [CvName("Ethylphosphate")]
        [Relationship("is_a", "UNIMOD", 0)]
        ETHYLPHOSPHATE = 726,
        
        [CvName("O-pinacolylmethylphosphonate")]
        [Relationship("is_a", "UNIMOD", 0)]
        O_PINACOLYLMETHYLPHOSPHONATE = 727,
        
        [CvName("Methylphosphonate")]
        [Relationship("is_a", "UNIMOD", 0)]
        METHYLPHOSPHONATE = 728,
        
        [CvName("O-Isopropylmethylphosphonate")]
        [Relationship("is_a", "UNIMOD", 0)]
        O_ISOPROPYLMETHYLPHOSPHONATE = 729,
        
        [CvName("iTRAQ8plex")]
        [Relationship("is_a", "UNIMOD", 0)]
        ITRAQ8PLEX = 730,
        
        [CvName("iTRAQ8plex:13C(6)15N(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        ITRAQ8PLEX_13C_6_15N_2_ = 731,
        
        [CvName("Ethanolamine")]
        [Relationship("is_a", "UNIMOD", 0)]
        ETHANOLAMINE = 734,
        
        [CvName("DTT_ST")]
        [Relationship("is_a", "UNIMOD", 0)]
        DTT_ST = 735,
        
        [CvName("DTT_C")]
        [Relationship("is_a", "UNIMOD", 0)]
        DTT_C = 736,
        
        [CvName("TMT6plex")]
        [Relationship("is_a", "UNIMOD", 0)]
        TMT6PLEX = 737,
        
        [CvName("TMT2plex")]
        [Relationship("is_a", "UNIMOD", 0)]
        TMT2PLEX = 738,
        
        [CvName("TMT")]
        [Relationship("is_a", "UNIMOD", 0)]
        TMT = 739,
        
        [CvName("ExacTagThiol")]
        [Relationship("is_a", "UNIMOD", 0)]
        EXACTAGTHIOL = 740,
        
        [CvName("ExacTagAmine")]
        [Relationship("is_a", "UNIMOD", 0)]
        EXACTAGAMINE = 741,
        
        /// <summary>
        /// Trace: "4-ONE+Delta:H(-2)O(-1)" gets the "_" prefix, then "-", "+", ":", "(-", ")", "(-"
        /// and the final ")" each become one "_", giving _4_ONE_DELTA_H_2_O_1_. Both negative
        /// counts lose their sign. Value 742 has no member.
        /// </summary>
        [CvName("4-ONE+Delta:H(-2)O(-1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        _4_ONE_DELTA_H_2_O_1_ = 743,
        
        [CvName("NO_SMX_SEMD")]
        [Relationship("is_a", "UNIMOD", 0)]
        NO_SMX_SEMD = 744,
        
        [CvName("NO_SMX_SMCT")]
        [Relationship("is_a", "UNIMOD", 0)]
        NO_SMX_SMCT = 745,
        
        [CvName("NO_SMX_SIMD")]
        [Relationship("is_a", "UNIMOD", 0)]
        NO_SMX_SIMD = 746,
        
        [CvName("Malonyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        MALONYL = 747,
        
        /// <summary>
        /// A CvName that starts with a digit and has no separator after it, "3sulfo", keeps the
        /// digit joined to the letters: the identifier is _3SULFO, not _3_SULFO. Value 749 has no
        /// member.
        /// </summary>
        [CvName("3sulfo")]
        [Relationship("is_a", "UNIMOD", 0)]
        _3SULFO = 748,
        
        /// <summary>
        /// This CvName is lowercase, "trifluoro", while the earlier entries "Fluoro" (127) and
        /// "Iodo" (129) are capitalised. The identifiers FLUORO and TRIFLUORO look uniform; only
        /// the CvName keeps the differing case.
        /// </summary>
        [CvName("trifluoro")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRIFLUORO = 750,
        
        [CvName("TNBS")]
        [Relationship("is_a", "UNIMOD", 0)]
        TNBS = 751,
        
        [CvName("IDEnT")]
        [Relationship("is_a", "UNIMOD", 0)]
        IDENT = 762,
        
        [CvName("DTT_ST:2H(6)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DTT_ST_2H_6_ = 763,
        
        [CvName("DTT_C:2H(6)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DTT_C_2H_6_ = 764,
        
        /// <summary>
        /// Hyphen-joined words rewrite to underscores: "Met-loss" gives MET_LOSS, the same shape
        /// the arrow gives in MET_HSE. Identifiers therefore do not separate "-" names from "-&gt;"
        /// names. The next member, MET_LOSS_ACETYL, adds "+Acetyl" to this one.
        /// </summary>
        [CvName("Met-loss")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_LOSS = 765,
        
        /// <summary>
        /// MET_LOSS (765) + ACETYL (1) equals 766, this member's value, but only because the values
        /// are adjacent. METHYL_DEAMIDATED at 528 shows that sums do not give combined terms in
        /// general. Trace: "Met-loss+Acetyl" gives MET_LOSS_ACETYL.
        /// </summary>
        [CvName("Met-loss+Acetyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_LOSS_ACETYL = 766,
        
        [CvName("Menadione-HQ")]
        [Relationship("is_a", "UNIMOD", 0)]
        MENADIONE_HQ = 767,
        
        /// <summary>
        /// Trace: "Methyl+Acetyl:2H(3)" gives METHYL_ACETYL_2H_3_. The colon that ties "2H(3)" to
        /// "Acetyl" becomes the same "_" as the "+" before it, so the identifier no longer shows
        /// which name the label text followed.
        /// </summary>
        [CvName("Methyl+Acetyl:2H(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        METHYL_ACETYL_2H_3_ = 768,
        
        [CvName("lapachenole")]
        [Relationship("is_a", "UNIMOD", 0)]
        LAPACHENOLE = 771,
        
        [CvName("Label:13C(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_5_ = 772,
        
        [CvName("maleimide")]
        [Relationship("is_a", "UNIMOD", 0)]
        MALEIMIDE = 773,
        
        [CvName("Biotin-phenacyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTIN_PHENACYL = 774,
        
        [CvName("Carboxymethyl:13C(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        CARBOXYMETHYL_13C_2_ = 775,
        
        [CvName("NEM:2H(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        NEM_2H_5_ = 776,
        
        [CvName("AEC-MAEC:2H(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        AEC_MAEC_2H_4_ = 792,
        
        [CvName("Hex(1)HexNAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_1_ = 793,
        
        /// <summary>
        /// Trace: in "Label:13C(6)+GG", ":" becomes "_", "(" becomes "_", and ")+" as one run
        /// becomes "_", giving LABEL_13C_6_GG. In LABEL_13C_6_ (188) the same ")" ends the name and
        /// becomes a trailing underscore. The result for a parenthesis depends on what follows it.
        /// </summary>
        [CvName("Label:13C(6)+GG")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_6_GG = 799,
        
        [CvName("Biotin:Thermo-21345")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTIN_THERMO_21345 = 800,
        
        [CvName("Pentylamine")]
        [Relationship("is_a", "UNIMOD", 0)]
        PENTYLAMINE = 801,
        
        [CvName("Biotin:Thermo-21360")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTIN_THERMO_21360 = 811,
        
        [CvName("Cy3b-maleimide")]
        [Relationship("is_a", "UNIMOD", 0)]
        CY3B_MALEIMIDE = 821,
        
        [CvName("Gly-loss+Amide")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLY_LOSS_AMIDE = 822,
        
        [CvName("Xlink:BMOE")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLINK_BMOE = 824,
        
        [CvName("Xlink:DFDNB")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLINK_DFDNB = 825,
        
        [CvName("TMPP-Ac")]
        [Relationship("is_a", "UNIMOD", 0)]
        TMPP_AC = 827,
        
        [CvName("Dihydroxyimidazolidine")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIHYDROXYIMIDAZOLIDINE = 830,
        
        [CvName("Label:2H(4)+Acetyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_2H_4_ACETYL = 834,
        
        [CvName("Label:13C(6)+Acetyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_6_ACETYL = 835,
        
        [CvName("Label:13C(6)15N(2)+Acetyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_6_15N_2_ACETYL = 836,
        
        [CvName("Arg->Npo")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG_NPO = 837,
        
        [CvName("EQIGG")]
        [Relationship("is_a", "UNIMOD", 0)]
        EQIGG = 846,
        
        [CvName("Arg2PG")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG2PG = 848,
        
        [CvName("cGMP")]
        [Relationship("is_a", "UNIMOD", 0)]
        CGMP = 849,
        
        [CvName("cGMP+RMP-loss")]
        [Relationship("is_a", "UNIMOD", 0)]
        CGMP_RMP_LOSS = 851,
        
        [CvName("Label:2H(4)+GG")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_2H_4_GG = 853,
        
        [CvName("MG-H1")]
        [Relationship("is_a", "UNIMOD", 0)]
        MG_H1 = 859,
        
        [CvName("G-H1")]
        [Relationship("is_a", "UNIMOD", 0)]
        G_H1 = 860,
        
        [CvName("ZGB")]
        [Relationship("is_a", "UNIMOD", 0)]
        ZGB = 861,
        
        [CvName("Label:13C(1)2H(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_1_2H_3_ = 862,
        
        [CvName("Label:13C(6)15N(2)+GG")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_6_15N_2_GG = 864,
        
        [CvName("ICPL:13C(6)2H(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        ICPL_13C_6_2H_4_ = 866,
        
        [CvName("QEQTGG")]
        [Relationship("is_a", "UNIMOD", 0)]
        QEQTGG = 876,
        
        [CvName("QQQTGG")]
        [Relationship("is_a", "UNIMOD", 0)]
        QQQTGG = 877,
        
        [CvName("Bodipy")]
        [Relationship("is_a", "UNIMOD", 0)]
        BODIPY = 878,
        
        [CvName("Biotin:Thermo-21325")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTIN_THERMO_21325 = 884,
        
        /// <summary>
        /// Trace: "Label:13C(1)2H(3)+Oxidation" gives LABEL_13C_1_2H_3_OXIDATION. The base
        /// LABEL_13C_1_2H_3_ is 862 and OXIDATION is 35. Their OR, 862 | 35 = 895, is
        /// BIOTIN_PEG_PRA, not this member (885).
        /// </summary>
        [CvName("Label:13C(1)2H(3)+Oxidation")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_1_2H_3_OXIDATION = 885,
        
        [CvName("HydroxymethylOP")]
        [Relationship("is_a", "UNIMOD", 0)]
        HYDROXYMETHYLOP = 886,
        
        [CvName("MDCC")]
        [Relationship("is_a", "UNIMOD", 0)]
        MDCC = 887,
        
        [CvName("mTRAQ")]
        [Relationship("is_a", "UNIMOD", 0)]
        MTRAQ = 888,
        
        [CvName("mTRAQ:13C(3)15N(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        MTRAQ_13C_3_15N_1_ = 889,
        
        [CvName("DyLight-maleimide")]
        [Relationship("is_a", "UNIMOD", 0)]
        DYLIGHT_MALEIMIDE = 890,
        
        [CvName("Methyl-PEO12-Maleimide")]
        [Relationship("is_a", "UNIMOD", 0)]
        METHYL_PEO12_MALEIMIDE = 891,
        
        [CvName("CarbamidomethylDTT")]
        [Relationship("is_a", "UNIMOD", 0)]
        CARBAMIDOMETHYLDTT = 893,
        
        [CvName("CarboxymethylDTT")]
        [Relationship("is_a", "UNIMOD", 0)]
        CARBOXYMETHYLDTT = 894,
        
        [CvName("Biotin-PEG-PRA")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTIN_PEG_PRA = 895,
        
        [CvName("Met->Aha")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_AHA = 896,
        
        [CvName("Label:15N(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_15N_4_ = 897,
        
        [CvName("pyrophospho")]
        [Relationship("is_a", "UNIMOD", 0)]
        PYROPHOSPHO = 898,
        
        [CvName("Met->Hpg")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_HPG = 899,
        
        /// <summary>
        /// Leading digit again: "4AcAllylGal" becomes _4ACALLYLGAL, with the letters uppercased and
        /// no separator after the digit. Value 900 has no member; 899 is MET_HPG.
        /// </summary>
        [CvName("4AcAllylGal")]
        [Relationship("is_a", "UNIMOD", 0)]
        _4ACALLYLGAL = 901,
        
        [CvName("DimethylArsino")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIMETHYLARSINO = 902,
        
        [CvName("Lys->CamCys")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_CAMCYS = 903,
        
        [CvName("Phe->CamCys")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHE_CAMCYS = 904,
        
        [CvName("Leu->MetOx")]
        [Relationship("is_a", "UNIMOD", 0)]
        LEU_METOX = 905,
        
        [CvName("Lys->MetOx")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_METOX = 906,
        
        [CvName("Galactosyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        GALACTOSYL = 907,
        
        [CvName("SMCC-maleimide")]
        [Relationship("is_a", "UNIMOD", 0)]
        SMCC_MALEIMIDE = 908,
        
        [CvName("Bacillosamine")]
        [Relationship("is_a", "UNIMOD", 0)]
        BACILLOSAMINE = 910,
        
        [CvName("MTSL")]
        [Relationship("is_a", "UNIMOD", 0)]
        MTSL = 911,
        
        [CvName("HNE-BAHAH")]
        [Relationship("is_a", "UNIMOD", 0)]
        HNE_BAHAH = 912,
        
        [CvName("Methylmalonylation")]
        [Relationship("is_a", "UNIMOD", 0)]
        METHYLMALONYLATION = 914,
        
        [CvName("Ethoxyformyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        ETHOXYFORMYL = 915,
        
        [CvName("Label:13C(4)15N(2)+GG")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_4_15N_2_GG = 923,
        
        [CvName("ethylamino")]
        [Relationship("is_a", "UNIMOD", 0)]
        ETHYLAMINO = 926,
        
        [CvName("MercaptoEthanol")]
        [Relationship("is_a", "UNIMOD", 0)]
        MERCAPTOETHANOL = 928,
        
        [CvName("Ethyl+Deamidated")]
        [Relationship("is_a", "UNIMOD", 0)]
        ETHYL_DEAMIDATED = 931,
        
        [CvName("VFQQQTGG")]
        [Relationship("is_a", "UNIMOD", 0)]
        VFQQQTGG = 932,
        
        [CvName("VIEVYQEQTGG")]
        [Relationship("is_a", "UNIMOD", 0)]
        VIEVYQEQTGG = 933,
        
        [CvName("AMTzHexNAc2")]
        [Relationship("is_a", "UNIMOD", 0)]
        AMTZHEXNAC2 = 934,
        
        [CvName("Atto495Maleimide")]
        [Relationship("is_a", "UNIMOD", 0)]
        ATTO495MALEIMIDE = 935,
        
        [CvName("Chlorination")]
        [Relationship("is_a", "UNIMOD", 0)]
        CHLORINATION = 936,
        
        [CvName("dichlorination")]
        [Relationship("is_a", "UNIMOD", 0)]
        DICHLORINATION = 937,
        
        [CvName("AROD")]
        [Relationship("is_a", "UNIMOD", 0)]
        AROD = 938,
        
        [CvName("Cys->methylaminoAla")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_METHYLAMINOALA = 939,
        
        [CvName("Cys->ethylaminoAla")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_ETHYLAMINOALA = 940,
        
        [CvName("DNPS")]
        [Relationship("is_a", "UNIMOD", 0)]
        DNPS = 941,
        
        [CvName("SulfoGMBS")]
        [Relationship("is_a", "UNIMOD", 0)]
        SULFOGMBS = 942,
        
        [CvName("DimethylamineGMBS")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIMETHYLAMINEGMBS = 943,
        
        [CvName("Label:15N(2)2H(9)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_15N_2_2H_9_ = 944,
        
        [CvName("LG-anhydrolactam")]
        [Relationship("is_a", "UNIMOD", 0)]
        LG_ANHYDROLACTAM = 946,
        
        [CvName("LG-pyrrole")]
        [Relationship("is_a", "UNIMOD", 0)]
        LG_PYRROLE = 947,
        
        [CvName("LG-anhyropyrrole")]
        [Relationship("is_a", "UNIMOD", 0)]
        LG_ANHYROPYRROLE = 948,
        
        [CvName("3-deoxyglucosone")]
        [Relationship("is_a", "UNIMOD", 0)]
        _3_DEOXYGLUCOSONE = 949,
        
        /// <summary>
        /// Values 950 to 956 form the cation block. CATION_LI and CATION_AG (955) have no bracket
        /// suffix and so no trailing underscore, while CATION_CA_II_ (951) and the other bracketed
        /// forms end in "_" from their "]". The earlier cations CATION_NA (30), CATION_K (530) and
        /// CATION_CU_I_ (531) sit outside this block.
        /// </summary>
        [CvName("Cation:Li")]
        [Relationship("is_a", "UNIMOD", 0)]
        CATION_LI = 950,
        
        [CvName("Cation:Ca[II]")]
        [Relationship("is_a", "UNIMOD", 0)]
        CATION_CA_II_ = 951,
        
        [CvName("Cation:Fe[II]")]
        [Relationship("is_a", "UNIMOD", 0)]
        CATION_FE_II_ = 952,
        
        [CvName("Cation:Ni[II]")]
        [Relationship("is_a", "UNIMOD", 0)]
        CATION_NI_II_ = 953,
        
        [CvName("Cation:Zn[II]")]
        [Relationship("is_a", "UNIMOD", 0)]
        CATION_ZN_II_ = 954,
        
        [CvName("Cation:Ag")]
        [Relationship("is_a", "UNIMOD", 0)]
        CATION_AG = 955,
        
        [CvName("Cation:Mg[II]")]
        [Relationship("is_a", "UNIMOD", 0)]
        CATION_MG_II_ = 956,
        
        /// <summary>
        /// Leading digit plus hyphen: "2-succinyl" gives _2_SUCCINYL. The names
        /// "2-monomethylsuccinyl" (1253) and "2-dimethylsuccinyl" (1262) follow the same pattern
        /// much later in value, and plain SUCCINYL is 64.
        /// </summary>
        [CvName("2-succinyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        _2_SUCCINYL = 957,
        
        [CvName("Propargylamine")]
        [Relationship("is_a", "UNIMOD", 0)]
        PROPARGYLAMINE = 958,
        
        [CvName("Phosphopropargyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHOSPHOPROPARGYL = 959,
        
        [CvName("SUMO2135")]
        [Relationship("is_a", "UNIMOD", 0)]
        SUMO2135 = 960,
        
        [CvName("SUMO3549")]
        [Relationship("is_a", "UNIMOD", 0)]
        SUMO3549 = 961,
        
        [CvName("thioacylPA")]
        [Relationship("is_a", "UNIMOD", 0)]
        THIOACYLPA = 967,
        
        [CvName("maleimide3")]
        [Relationship("is_a", "UNIMOD", 0)]
        MALEIMIDE3 = 971,
        
        [CvName("maleimide5")]
        [Relationship("is_a", "UNIMOD", 0)]
        MALEIMIDE5 = 972,
        
        [CvName("Puromycin")]
        [Relationship("is_a", "UNIMOD", 0)]
        PUROMYCIN = 973,
        
        [CvName("Chlorpyrifos")]
        [Relationship("is_a", "UNIMOD", 0)]
        CHLORPYRIFOS = 975,
        
        [CvName("Carbofuran")]
        [Relationship("is_a", "UNIMOD", 0)]
        CARBOFURAN = 977,
        
        [CvName("BITC")]
        [Relationship("is_a", "UNIMOD", 0)]
        BITC = 978,
        
        [CvName("PEITC")]
        [Relationship("is_a", "UNIMOD", 0)]
        PEITC = 979,
        
        [CvName("glucosone")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLUCOSONE = 981,
        
        [CvName("cysTMT")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYSTMT = 984,
        
        [CvName("cysTMT6plex")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYSTMT6PLEX = 985,
        
        /// <summary>
        /// Worked OR: LABEL_13C_6_ (188) | DIMETHYL (36) is 188 again, because every bit of 36 is
        /// already set in 188, so OR-ing drops DIMETHYL without trace. Their sum, 224, has no
        /// member. The combined term is this separate member, 986.
        /// </summary>
        [CvName("Label:13C(6)+Dimethyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_6_DIMETHYL = 986,
        
        [CvName("Label:13C(6)15N(2)+Dimethyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_6_15N_2_DIMETHYL = 987,
        
        [CvName("Ammonium")]
        [Relationship("is_a", "UNIMOD", 0)]
        AMMONIUM = 989,
        
        /// <summary>
        /// Existing underscores and other punctuation merge the same way: "ISD_z+2_ion" keeps its
        /// underscores and turns "+" into "_", giving ISD_Z_2_ION. The "+" is no longer visible, so
        /// "ISD_z_2_ion" would give this identifier too. Values 990 and 992 have no member.
        /// </summary>
        [CvName("ISD_z+2_ion")]
        [Relationship("is_a", "UNIMOD", 0)]
        ISD_Z_2_ION = 991,
        
        [CvName("Biotin:Sigma-B1267")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTIN_SIGMA_B1267 = 993,
        
        [CvName("Label:15N(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_15N_1_ = 994,
        
        [CvName("Label:15N(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_15N_2_ = 995,
        
        [CvName("Label:15N(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_15N_3_ = 996,
        
        [CvName("sulfo+amino")]
        [Relationship("is_a", "UNIMOD", 0)]
        SULFO_AMINO = 997,
        
        /// <summary>
        /// Values 998 and 999 have no member. This is the first four-digit value. A fixed-width
        /// text form of these values needs at least four digits, since the largest value in the
        /// file is 1846.
        /// </summary>
        [CvName("AHA-Alkyne")]
        [Relationship("is_a", "UNIMOD", 0)]
        AHA_ALKYNE = 1000,
        
        [CvName("AHA-Alkyne-KDDDD")]
        [Relationship("is_a", "UNIMOD", 0)]
        AHA_ALKYNE_KDDDD = 1001,
        
        [CvName("EGCG1")]
        [Relationship("is_a", "UNIMOD", 0)]
        EGCG1 = 1002,
        
        [CvName("EGCG2")]
        [Relationship("is_a", "UNIMOD", 0)]
        EGCG2 = 1003,
        
        [CvName("Label:13C(6)15N(4)+Methyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_6_15N_4_METHYL = 1004,
        
        [CvName("Label:13C(6)15N(4)+Dimethyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_6_15N_4_DIMETHYL = 1005,
        
        /// <summary>
        /// Trace: "Label:13C(6)15N(4)+Methyl:2H(3)13C(1)" becomes
        /// LABEL_13C_6_15N_4_METHYL_2H_3_13C_1_, one member at 1006. Its parts are
        /// LABEL_13C_6_15N_4_ (267) and METHYL_2H_3_13C_1_ (329). Their sum, 596, is LYS_GLU, and
        /// their OR, 331, has no member. Combined terms can only be found by their whole names.
        /// </summary>
        [CvName("Label:13C(6)15N(4)+Methyl:2H(3)13C(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_6_15N_4_METHYL_2H_3_13C_1_ = 1006,
        
        [CvName("Label:13C(6)15N(4)+Dimethyl:2H(6)13C(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_6_15N_4_DIMETHYL_2H_6_13C_2_ = 1007,
        
        [CvName("Cys->CamSec")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_CAMSEC = 1008,
        
        [CvName("Thiazolidine")]
        [Relationship("is_a", "UNIMOD", 0)]
        THIAZOLIDINE = 1009,
        
        /// <summary>
        /// An all-uppercase CvName with no punctuation is already its own identifier. Values 1011
        /// and 1013 have no member, on either side of 1012.
        /// </summary>
        [CvName("DEDGFLYMVYASQETFG")]
        [Relationship("is_a", "UNIMOD", 0)]
        DEDGFLYMVYASQETFG = 1010,
        
        [CvName("Biotin:Invitrogen-M1602")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTIN_INVITROGEN_M1602 = 1012,
        
        [CvName("glycidamide")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLYCIDAMIDE = 1014,
        
        [CvName("Ahx2+Hsl")]
        [Relationship("is_a", "UNIMOD", 0)]
        AHX2_HSL = 1015,
        
        [CvName("DMPO")]
        [Relationship("is_a", "UNIMOD", 0)]
        DMPO = 1017,
        
        [CvName("ICDID")]
        [Relationship("is_a", "UNIMOD", 0)]
        ICDID = 1018,
        
        [CvName("ICDID:2H(6)")]
        [Relationship("is_a", "UNIMOD", 0)]
        ICDID_2H_6_ = 1019,
        
        [CvName("Xlink:DSS")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLINK_DSS = 1020,
        
        [CvName("Xlink:EGS244")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLINK_EGS244 = 1021,
        
        [CvName("Xlink:DST")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLINK_DST = 1022,
        
        [CvName("Xlink:DTSSP")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLINK_DTSSP = 1023,
        
        [CvName("Xlink:SMCC")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLINK_SMCC = 1024,
        
        [CvName("Xlink:DMP-de")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLINK_DMP_DE = 1027,
        
        [CvName("Xlink:EGS115")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLINK_EGS115 = 1028,
        
        [CvName("Biotin:Thermo-88310")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTIN_THERMO_88310 = 1031,
        
        [CvName("2-nitrobenzyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        _2_NITROBENZYL = 1032,
        
        [CvName("Cys->SecNEM")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_SECNEM = 1033,
        
        [CvName("Cys->SecNEM:2H(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_SECNEM_2H_5_ = 1034,
        
        [CvName("Thiadiazole")]
        [Relationship("is_a", "UNIMOD", 0)]
        THIADIAZOLE = 1035,
        
        [CvName("Withaferin")]
        [Relationship("is_a", "UNIMOD", 0)]
        WITHAFERIN = 1036,
        
        [CvName("Biotin:Thermo-88317")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTIN_THERMO_88317 = 1037,
        
        [CvName("TAMRA-FP")]
        [Relationship("is_a", "UNIMOD", 0)]
        TAMRA_FP = 1038,
        
        [CvName("Biotin:Thermo-21901+H2O")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTIN_THERMO_21901_H2O = 1039,
        
        [CvName("Deoxyhypusine")]
        [Relationship("is_a", "UNIMOD", 0)]
        DEOXYHYPUSINE = 1041,
        
        [CvName("Acetyldeoxyhypusine")]
        [Relationship("is_a", "UNIMOD", 0)]
        ACETYLDEOXYHYPUSINE = 1042,
        
        [CvName("Acetylhypusine")]
        [Relationship("is_a", "UNIMOD", 0)]
        ACETYLHYPUSINE = 1043,
        
        /// <summary>
        /// Start of the second band of single-residue entries, 1044 to 1248. "Ala-&gt;" entries
        /// therefore appear twice, at 540 to 546 and at 1044 to 1054. A range test such as 540 ≤ v
        /// ≤ 683 catches only part of them, so selecting them needs the CvName text, not a value
        /// range.
        /// </summary>
        [CvName("Ala->Cys")]
        [Relationship("is_a", "UNIMOD", 0)]
        ALA_CYS = 1044,
        
        [CvName("Ala->Phe")]
        [Relationship("is_a", "UNIMOD", 0)]
        ALA_PHE = 1045,
        
        [CvName("Ala->His")]
        [Relationship("is_a", "UNIMOD", 0)]
        ALA_HIS = 1046,
        
        [CvName("Ala->Xle")]
        [Relationship("is_a", "UNIMOD", 0)]
        ALA_XLE = 1047,
        
        [CvName("Ala->Lys")]
        [Relationship("is_a", "UNIMOD", 0)]
        ALA_LYS = 1048,
        
        [CvName("Ala->Met")]
        [Relationship("is_a", "UNIMOD", 0)]
        ALA_MET = 1049,
        
        [CvName("Ala->Asn")]
        [Relationship("is_a", "UNIMOD", 0)]
        ALA_ASN = 1050,
        
        [CvName("Ala->Gln")]
        [Relationship("is_a", "UNIMOD", 0)]
        ALA_GLN = 1051,
        
        [CvName("Ala->Arg")]
        [Relationship("is_a", "UNIMOD", 0)]
        ALA_ARG = 1052,
        
        [CvName("Ala->Trp")]
        [Relationship("is_a", "UNIMOD", 0)]
        ALA_TRP = 1053,
        
        [CvName("Ala->Tyr")]
        [Relationship("is_a", "UNIMOD", 0)]
        ALA_TYR = 1054,
        
        /// <summary>
        /// The "Cys-&gt;" residue targets are split between bands: Phe, Ser, Trp, Tyr, Arg and Gly
        /// are at 547 to 552, and twelve more run from 1055 to 1066 here. Other "Cys-&gt;" names,
        /// such as CYS_DHA (368), lie outside both bands.
        /// </summary>
        [CvName("Cys->Ala")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_ALA = 1055,
        
        [CvName("Cys->Asp")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_ASP = 1056,
        
        [CvName("Cys->Glu")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_GLU = 1057,
        
        [CvName("Cys->His")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_HIS = 1058,
        
        [CvName("Cys->Xle")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_XLE = 1059,
        
        [CvName("Cys->Lys")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_LYS = 1060,
        
        [CvName("Cys->Met")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_MET = 1061,
        
        [CvName("Cys->Asn")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_ASN = 1062,
        
        [CvName("Cys->Pro")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_PRO = 1063,
        
        [CvName("Cys->Gln")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_GLN = 1064,
        
        [CvName("Cys->Thr")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_THR = 1065,
        
        [CvName("Cys->Val")]
        [Relationship("is_a", "UNIMOD", 0)]
        CYS_VAL = 1066,
        
        [CvName("Asp->Cys")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASP_CYS = 1067,
        
        [CvName("Asp->Phe")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASP_PHE = 1068,
        
        [CvName("Asp->Xle")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASP_XLE = 1069,
        
        [CvName("Asp->Lys")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASP_LYS = 1070,
        
        [CvName("Asp->Met")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASP_MET = 1071,
        
        [CvName("Asp->Pro")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASP_PRO = 1072,
        
        [CvName("Asp->Gln")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASP_GLN = 1073,
        
        [CvName("Asp->Arg")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASP_ARG = 1074,
        
        [CvName("Asp->Ser")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASP_SER = 1075,
        
        [CvName("Asp->Thr")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASP_THR = 1076,
        
        [CvName("Asp->Trp")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASP_TRP = 1077,
        
        [CvName("Glu->Cys")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLU_CYS = 1078,
        
        [CvName("Glu->Phe")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLU_PHE = 1079,
        
        [CvName("Glu->His")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLU_HIS = 1080,
        
        [CvName("Glu->Xle")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLU_XLE = 1081,
        
        [CvName("Glu->Met")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLU_MET = 1082,
        
        [CvName("Glu->Asn")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLU_ASN = 1083,
        
        [CvName("Glu->Pro")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLU_PRO = 1084,
        
        [CvName("Glu->Arg")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLU_ARG = 1085,
        
        [CvName("Glu->Ser")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLU_SER = 1086,
        
        [CvName("Glu->Thr")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLU_THR = 1087,
        
        [CvName("Glu->Trp")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLU_TRP = 1088,
        
        [CvName("Glu->Tyr")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLU_TYR = 1089,
        
        [CvName("Phe->Ala")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHE_ALA = 1090,
        
        [CvName("Phe->Asp")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHE_ASP = 1091,
        
        [CvName("Phe->Glu")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHE_GLU = 1092,
        
        [CvName("Phe->Gly")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHE_GLY = 1093,
        
        [CvName("Phe->His")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHE_HIS = 1094,
        
        [CvName("Phe->Lys")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHE_LYS = 1095,
        
        [CvName("Phe->Met")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHE_MET = 1096,
        
        [CvName("Phe->Asn")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHE_ASN = 1097,
        
        [CvName("Phe->Pro")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHE_PRO = 1098,
        
        [CvName("Phe->Gln")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHE_GLN = 1099,
        
        [CvName("Phe->Arg")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHE_ARG = 1100,
        
        [CvName("Phe->Thr")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHE_THR = 1101,
        
        [CvName("Phe->Trp")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHE_TRP = 1102,
        
        [CvName("Gly->Phe")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLY_PHE = 1103,
        
        [CvName("Gly->His")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLY_HIS = 1104,
        
        [CvName("Gly->Xle")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLY_XLE = 1105,
        
        [CvName("Gly->Lys")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLY_LYS = 1106,
        
        [CvName("Gly->Met")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLY_MET = 1107,
        
        [CvName("Gly->Asn")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLY_ASN = 1108,
        
        [CvName("Gly->Pro")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLY_PRO = 1109,
        
        [CvName("Gly->Gln")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLY_GLN = 1110,
        
        [CvName("Gly->Thr")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLY_THR = 1111,
        
        [CvName("Gly->Tyr")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLY_TYR = 1112,
        
        [CvName("His->Ala")]
        [Relationship("is_a", "UNIMOD", 0)]
        HIS_ALA = 1113,
        
        [CvName("His->Cys")]
        [Relationship("is_a", "UNIMOD", 0)]
        HIS_CYS = 1114,
        
        [CvName("His->Glu")]
        [Relationship("is_a", "UNIMOD", 0)]
        HIS_GLU = 1115,
        
        [CvName("His->Phe")]
        [Relationship("is_a", "UNIMOD", 0)]
        HIS_PHE = 1116,
        
        [CvName("His->Gly")]
        [Relationship("is_a", "UNIMOD", 0)]
        HIS_GLY = 1117,
        
        /// <summary>
        /// Value 1118 has no member. It is the only hole in the 1044 to 1248 band, between HIS_GLY
        /// (1117) and HIS_LYS (1119). A loop over that range that casts each int to Unimod yields
        /// one undefined value.
        /// </summary>
        [CvName("His->Lys")]
        [Relationship("is_a", "UNIMOD", 0)]
        HIS_LYS = 1119,
        
        [CvName("His->Met")]
        [Relationship("is_a", "UNIMOD", 0)]
        HIS_MET = 1120,
        
        [CvName("His->Ser")]
        [Relationship("is_a", "UNIMOD", 0)]
        HIS_SER = 1121,
        
        [CvName("His->Thr")]
        [Relationship("is_a", "UNIMOD", 0)]
        HIS_THR = 1122,
        
        [CvName("His->Val")]
        [Relationship("is_a", "UNIMOD", 0)]
        HIS_VAL = 1123,
        
        [CvName("His->Trp")]
        [Relationship("is_a", "UNIMOD", 0)]
        HIS_TRP = 1124,
        
        [CvName("Xle->Ala")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLE_ALA = 1125,
        
        [CvName("Xle->Cys")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLE_CYS = 1126,
        
        [CvName("Xle->Asp")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLE_ASP = 1127,
        
        [CvName("Xle->Glu")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLE_GLU = 1128,
        
        [CvName("Xle->Gly")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLE_GLY = 1129,
        
        [CvName("Xle->Tyr")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLE_TYR = 1130,
        
        [CvName("Lys->Ala")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_ALA = 1131,
        
        [CvName("Lys->Cys")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_CYS = 1132,
        
        [CvName("Lys->Asp")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_ASP = 1133,
        
        [CvName("Lys->Phe")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_PHE = 1134,
        
        [CvName("Lys->Gly")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_GLY = 1135,
        
        [CvName("Lys->His")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_HIS = 1136,
        
        [CvName("Lys->Pro")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_PRO = 1137,
        
        [CvName("Lys->Ser")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_SER = 1138,
        
        [CvName("Lys->Val")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_VAL = 1139,
        
        [CvName("Lys->Trp")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_TRP = 1140,
        
        [CvName("Lys->Tyr")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS_TYR = 1141,
        
        [CvName("Met->Ala")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_ALA = 1142,
        
        [CvName("Met->Cys")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_CYS = 1143,
        
        [CvName("Met->Asp")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_ASP = 1144,
        
        [CvName("Met->Glu")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_GLU = 1145,
        
        [CvName("Met->Phe")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_PHE = 1146,
        
        [CvName("Met->Gly")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_GLY = 1147,
        
        [CvName("Met->His")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_HIS = 1148,
        
        [CvName("Met->Asn")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_ASN = 1149,
        
        [CvName("Met->Pro")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_PRO = 1150,
        
        [CvName("Met->Gln")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_GLN = 1151,
        
        [CvName("Met->Ser")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_SER = 1152,
        
        [CvName("Met->Trp")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_TRP = 1153,
        
        [CvName("Met->Tyr")]
        [Relationship("is_a", "UNIMOD", 0)]
        MET_TYR = 1154,
        
        [CvName("Asn->Ala")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASN_ALA = 1155,
        
        [CvName("Asn->Cys")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASN_CYS = 1156,
        
        [CvName("Asn->Glu")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASN_GLU = 1157,
        
        [CvName("Asn->Phe")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASN_PHE = 1158,
        
        [CvName("Asn->Gly")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASN_GLY = 1159,
        
        [CvName("Asn->Met")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASN_MET = 1160,
        
        [CvName("Asn->Pro")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASN_PRO = 1161,
        
        [CvName("Asn->Gln")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASN_GLN = 1162,
        
        [CvName("Asn->Arg")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASN_ARG = 1163,
        
        [CvName("Asn->Val")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASN_VAL = 1164,
        
        [CvName("Asn->Trp")]
        [Relationship("is_a", "UNIMOD", 0)]
        ASN_TRP = 1165,
        
        [CvName("Pro->Cys")]
        [Relationship("is_a", "UNIMOD", 0)]
        PRO_CYS = 1166,
        
        [CvName("Pro->Asp")]
        [Relationship("is_a", "UNIMOD", 0)]
        PRO_ASP = 1167,
        
        [CvName("Pro->Glu")]
        [Relationship("is_a", "UNIMOD", 0)]
        PRO_GLU = 1168,
        
        [CvName("Pro->Phe")]
        [Relationship("is_a", "UNIMOD", 0)]
        PRO_PHE = 1169,
        
        [CvName("Pro->Gly")]
        [Relationship("is_a", "UNIMOD", 0)]
        PRO_GLY = 1170,
        
        [CvName("Pro->Lys")]
        [Relationship("is_a", "UNIMOD", 0)]
        PRO_LYS = 1171,
        
        [CvName("Pro->Met")]
        [Relationship("is_a", "UNIMOD", 0)]
        PRO_MET = 1172,
        
        [CvName("Pro->Asn")]
        [Relationship("is_a", "UNIMOD", 0)]
        PRO_ASN = 1173,
        
        [CvName("Pro->Val")]
        [Relationship("is_a", "UNIMOD", 0)]
        PRO_VAL = 1174,
        
        [CvName("Pro->Trp")]
        [Relationship("is_a", "UNIMOD", 0)]
        PRO_TRP = 1175,
        
        [CvName("Pro->Tyr")]
        [Relationship("is_a", "UNIMOD", 0)]
        PRO_TYR = 1176,
        
        [CvName("Gln->Ala")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLN_ALA = 1177,
        
        [CvName("Gln->Cys")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLN_CYS = 1178,
        
        [CvName("Gln->Asp")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLN_ASP = 1179,
        
        [CvName("Gln->Phe")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLN_PHE = 1180,
        
        [CvName("Gln->Gly")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLN_GLY = 1181,
        
        [CvName("Gln->Met")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLN_MET = 1182,
        
        [CvName("Gln->Asn")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLN_ASN = 1183,
        
        [CvName("Gln->Ser")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLN_SER = 1184,
        
        [CvName("Gln->Thr")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLN_THR = 1185,
        
        [CvName("Gln->Val")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLN_VAL = 1186,
        
        [CvName("Gln->Trp")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLN_TRP = 1187,
        
        [CvName("Gln->Tyr")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLN_TYR = 1188,
        
        [CvName("Arg->Ala")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG_ALA = 1189,
        
        [CvName("Arg->Asp")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG_ASP = 1190,
        
        [CvName("Arg->Glu")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG_GLU = 1191,
        
        [CvName("Arg->Asn")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG_ASN = 1192,
        
        [CvName("Arg->Val")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG_VAL = 1193,
        
        [CvName("Arg->Tyr")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG_TYR = 1194,
        
        [CvName("Arg->Phe")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG_PHE = 1195,
        
        [CvName("Ser->Asp")]
        [Relationship("is_a", "UNIMOD", 0)]
        SER_ASP = 1196,
        
        [CvName("Ser->Glu")]
        [Relationship("is_a", "UNIMOD", 0)]
        SER_GLU = 1197,
        
        [CvName("Ser->His")]
        [Relationship("is_a", "UNIMOD", 0)]
        SER_HIS = 1198,
        
        [CvName("Ser->Lys")]
        [Relationship("is_a", "UNIMOD", 0)]
        SER_LYS = 1199,
        
        [CvName("Ser->Met")]
        [Relationship("is_a", "UNIMOD", 0)]
        SER_MET = 1200,
        
        [CvName("Ser->Gln")]
        [Relationship("is_a", "UNIMOD", 0)]
        SER_GLN = 1201,
        
        [CvName("Ser->Val")]
        [Relationship("is_a", "UNIMOD", 0)]
        SER_VAL = 1202,
        
        [CvName("Thr->Cys")]
        [Relationship("is_a", "UNIMOD", 0)]
        THR_CYS = 1203,
        
        [CvName("Thr->Asp")]
        [Relationship("is_a", "UNIMOD", 0)]
        THR_ASP = 1204,
        
        [CvName("Thr->Glu")]
        [Relationship("is_a", "UNIMOD", 0)]
        THR_GLU = 1205,
        
        [CvName("Thr->Phe")]
        [Relationship("is_a", "UNIMOD", 0)]
        THR_PHE = 1206,
        
        [CvName("Thr->Gly")]
        [Relationship("is_a", "UNIMOD", 0)]
        THR_GLY = 1207,
        
        [CvName("Thr->His")]
        [Relationship("is_a", "UNIMOD", 0)]
        THR_HIS = 1208,
        
        [CvName("Thr->Gln")]
        [Relationship("is_a", "UNIMOD", 0)]
        THR_GLN = 1209,
        
        [CvName("Thr->Val")]
        [Relationship("is_a", "UNIMOD", 0)]
        THR_VAL = 1210,
        
        [CvName("Thr->Trp")]
        [Relationship("is_a", "UNIMOD", 0)]
        THR_TRP = 1211,
        
        [CvName("Thr->Tyr")]
        [Relationship("is_a", "UNIMOD", 0)]
        THR_TYR = 1212,
        
        [CvName("Val->Cys")]
        [Relationship("is_a", "UNIMOD", 0)]
        VAL_CYS = 1213,
        
        [CvName("Val->His")]
        [Relationship("is_a", "UNIMOD", 0)]
        VAL_HIS = 1214,
        
        [CvName("Val->Lys")]
        [Relationship("is_a", "UNIMOD", 0)]
        VAL_LYS = 1215,
        
        [CvName("Val->Asn")]
        [Relationship("is_a", "UNIMOD", 0)]
        VAL_ASN = 1216,
        
        [CvName("Val->Pro")]
        [Relationship("is_a", "UNIMOD", 0)]
        VAL_PRO = 1217,
        
        [CvName("Val->Gln")]
        [Relationship("is_a", "UNIMOD", 0)]
        VAL_GLN = 1218,
        
        [CvName("Val->Arg")]
        [Relationship("is_a", "UNIMOD", 0)]
        VAL_ARG = 1219,
        
        [CvName("Val->Ser")]
        [Relationship("is_a", "UNIMOD", 0)]
        VAL_SER = 1220,
        
        [CvName("Val->Thr")]
        [Relationship("is_a", "UNIMOD", 0)]
        VAL_THR = 1221,
        
        [CvName("Val->Trp")]
        [Relationship("is_a", "UNIMOD", 0)]
        VAL_TRP = 1222,
        
        [CvName("Val->Tyr")]
        [Relationship("is_a", "UNIMOD", 0)]
        VAL_TYR = 1223,
        
        [CvName("Trp->Ala")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRP_ALA = 1224,
        
        [CvName("Trp->Asp")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRP_ASP = 1225,
        
        [CvName("Trp->Glu")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRP_GLU = 1226,
        
        [CvName("Trp->Phe")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRP_PHE = 1227,
        
        [CvName("Trp->His")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRP_HIS = 1228,
        
        [CvName("Trp->Lys")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRP_LYS = 1229,
        
        [CvName("Trp->Met")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRP_MET = 1230,
        
        [CvName("Trp->Asn")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRP_ASN = 1231,
        
        [CvName("Trp->Pro")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRP_PRO = 1232,
        
        [CvName("Trp->Gln")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRP_GLN = 1233,
        
        [CvName("Trp->Thr")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRP_THR = 1234,
        
        [CvName("Trp->Val")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRP_VAL = 1235,
        
        [CvName("Trp->Tyr")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRP_TYR = 1236,
        
        [CvName("Tyr->Ala")]
        [Relationship("is_a", "UNIMOD", 0)]
        TYR_ALA = 1237,
        
        [CvName("Tyr->Glu")]
        [Relationship("is_a", "UNIMOD", 0)]
        TYR_GLU = 1238,
        
        [CvName("Tyr->Gly")]
        [Relationship("is_a", "UNIMOD", 0)]
        TYR_GLY = 1239,
        
        [CvName("Tyr->Lys")]
        [Relationship("is_a", "UNIMOD", 0)]
        TYR_LYS = 1240,
        
        [CvName("Tyr->Met")]
        [Relationship("is_a", "UNIMOD", 0)]
        TYR_MET = 1241,
        
        [CvName("Tyr->Pro")]
        [Relationship("is_a", "UNIMOD", 0)]
        TYR_PRO = 1242,
        
        [CvName("Tyr->Gln")]
        [Relationship("is_a", "UNIMOD", 0)]
        TYR_GLN = 1243,
        
        [CvName("Tyr->Arg")]
        [Relationship("is_a", "UNIMOD", 0)]
        TYR_ARG = 1244,
        
        [CvName("Tyr->Thr")]
        [Relationship("is_a", "UNIMOD", 0)]
        TYR_THR = 1245,
        
        [CvName("Tyr->Val")]
        [Relationship("is_a", "UNIMOD", 0)]
        TYR_VAL = 1246,
        
        [CvName("Tyr->Trp")]
        [Relationship("is_a", "UNIMOD", 0)]
        TYR_TRP = 1247,
        
        [CvName("Tyr->Xle")]
        [Relationship("is_a", "UNIMOD", 0)]
        TYR_XLE = 1248,
        
        [CvName("AHA-SS")]
        [Relationship("is_a", "UNIMOD", 0)]
        AHA_SS = 1249,
        
        [CvName("AHA-SS_CAM")]
        [Relationship("is_a", "UNIMOD", 0)]
        AHA_SS_CAM = 1250,
        
        [CvName("Biotin:Thermo-33033")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTIN_THERMO_33033 = 1251,
        
        [CvName("Biotin:Thermo-33033-H")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTIN_THERMO_33033_H = 1252,
        
        [CvName("2-monomethylsuccinyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        _2_MONOMETHYLSUCCINYL = 1253,
        
        [CvName("Saligenin")]
        [Relationship("is_a", "UNIMOD", 0)]
        SALIGENIN = 1254,
        
        [CvName("Cresylphosphate")]
        [Relationship("is_a", "UNIMOD", 0)]
        CRESYLPHOSPHATE = 1255,
        
        [CvName("CresylSaligeninPhosphate")]
        [Relationship("is_a", "UNIMOD", 0)]
        CRESYLSALIGENINPHOSPHATE = 1256,
        
        [CvName("Ub-Br2")]
        [Relationship("is_a", "UNIMOD", 0)]
        UB_BR2 = 1257,
        
        [CvName("Ub-VME")]
        [Relationship("is_a", "UNIMOD", 0)]
        UB_VME = 1258,
        
        [CvName("Ub-amide")]
        [Relationship("is_a", "UNIMOD", 0)]
        UB_AMIDE = 1260,
        
        [CvName("Ub-fluorescein")]
        [Relationship("is_a", "UNIMOD", 0)]
        UB_FLUORESCEIN = 1261,
        
        [CvName("2-dimethylsuccinyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        _2_DIMETHYLSUCCINYL = 1262,
        
        /// <summary>
        /// A single residue name: "Gly" gives GLY. "Gly" also starts many other names, so GLY is a
        /// prefix of GLY_ALA (571) and GLY_LOSS_AMIDE (822). A StartsWith test on identifiers would
        /// group them with this member.
        /// </summary>
        [CvName("Gly")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLY = 1263,
        
        [CvName("pupylation")]
        [Relationship("is_a", "UNIMOD", 0)]
        PUPYLATION = 1264,
        
        /// <summary>
        /// Value 1265 has no member. Here 1266 | OXIDATION (35) happens to equal 1267, the next
        /// member LABEL_13C_4_OXIDATION, but at 862 | 35 the same operation lands on an unrelated
        /// member. Combined terms must be looked up, not computed.
        /// </summary>
        [CvName("Label:13C(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_4_ = 1266,
        
        [CvName("Label:13C(4)+Oxidation")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_4_OXIDATION = 1267,
        
        [CvName("HCysThiolactone")]
        [Relationship("is_a", "UNIMOD", 0)]
        HCYSTHIOLACTONE = 1270,
        
        [CvName("HCysteinyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        HCYSTEINYL = 1271,
        
        [CvName("UgiJoullie")]
        [Relationship("is_a", "UNIMOD", 0)]
        UGIJOULLIE = 1276,
        
        [CvName("Dipyridyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIPYRIDYL = 1277,
        
        [CvName("Furan")]
        [Relationship("is_a", "UNIMOD", 0)]
        FURAN = 1278,
        
        [CvName("Difuran")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIFURAN = 1279,
        
        [CvName("BMP-piperidinol")]
        [Relationship("is_a", "UNIMOD", 0)]
        BMP_PIPERIDINOL = 1281,
        
        [CvName("UgiJoullieProGly")]
        [Relationship("is_a", "UNIMOD", 0)]
        UGIJOULLIEPROGLY = 1282,
        
        [CvName("UgiJoullieProGlyProGly")]
        [Relationship("is_a", "UNIMOD", 0)]
        UGIJOULLIEPROGLYPROGLY = 1283,
        
        [CvName("IMEHex(2)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        IMEHEX_2_NEUAC_1_ = 1286,
        
        [CvName("Arg-loss")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG_LOSS = 1287,
        
        /// <summary>
        /// ARG (1288) follows ARG_LOSS (1287), built from "Arg-loss". Hyphen and arrow both give
        /// "_", so ARG_LOSS and ARG_LYS (640, from "Arg-&gt;Lys") have the same shape as
        /// identifiers. Their CvNames differ by "-loss" against "-&gt;Lys".
        /// </summary>
        [CvName("Arg")]
        [Relationship("is_a", "UNIMOD", 0)]
        ARG = 1288,
        
        [CvName("Butyryl")]
        [Relationship("is_a", "UNIMOD", 0)]
        BUTYRYL = 1289,
        
        [CvName("Dicarbamidomethyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        DICARBAMIDOMETHYL = 1290,
        
        [CvName("Dimethyl:2H(6)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIMETHYL_2H_6_ = 1291,
        
        [CvName("GGQ")]
        [Relationship("is_a", "UNIMOD", 0)]
        GGQ = 1292,
        
        [CvName("QTGG")]
        [Relationship("is_a", "UNIMOD", 0)]
        QTGG = 1293,
        
        /// <summary>
        /// Values 1294 and 1295 have no member. LABEL_13C_3_ (1296) and LABEL_13C_3_15N_1_ (1297)
        /// are adjacent. PROPIONYL_13C_3_ (59) has the same label text after a colon, so both
        /// identifiers contain "13C_3_".
        /// </summary>
        [CvName("Label:13C(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_3_ = 1296,
        
        [CvName("Label:13C(3)15N(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_3_15N_1_ = 1297,
        
        [CvName("Label:13C(4)15N(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_4_15N_1_ = 1298,
        
        [CvName("Label:2H(10)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_2H_10_ = 1299,
        
        [CvName("Label:2H(4)13C(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_2H_4_13C_1_ = 1300,
        
        /// <summary>
        /// LYS (1301), a single residue name, sits between LABEL_2H_4_13C_1_ (1300) and another
        /// labelled entry at 1302. Value order does not group terms by kind.
        /// </summary>
        [CvName("Lys")]
        [Relationship("is_a", "UNIMOD", 0)]
        LYS = 1301,
        
        [CvName("mTRAQ:13C(6)15N(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        MTRAQ_13C_6_15N_2_ = 1302,
        
        [CvName("NeuAc")]
        [Relationship("is_a", "UNIMOD", 0)]
        NEUAC = 1303,
        
        [CvName("NeuGc")]
        [Relationship("is_a", "UNIMOD", 0)]
        NEUGC = 1304,
        
        [CvName("Propyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        PROPYL = 1305,
        
        [CvName("Propyl:2H(6)")]
        [Relationship("is_a", "UNIMOD", 0)]
        PROPYL_2H_6_ = 1306,
        
        [CvName("Propiophenone")]
        [Relationship("is_a", "UNIMOD", 0)]
        PROPIOPHENONE = 1310,
        
        [CvName("Delta:H(6)C(3)O(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DELTA_H_6_C_3_O_1_ = 1312,
        
        [CvName("Delta:H(8)C(6)O(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DELTA_H_8_C_6_O_1_ = 1313,
        
        [CvName("biotinAcrolein298")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTINACROLEIN298 = 1314,
        
        [CvName("MM-diphenylpentanone")]
        [Relationship("is_a", "UNIMOD", 0)]
        MM_DIPHENYLPENTANONE = 1315,
        
        [CvName("EHD-diphenylpentanone")]
        [Relationship("is_a", "UNIMOD", 0)]
        EHD_DIPHENYLPENTANONE = 1317,
        
        [CvName("Biotin:Thermo-21901+2H2O")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTIN_THERMO_21901_2H2O = 1320,
        
        [CvName("DiLeu4plex115")]
        [Relationship("is_a", "UNIMOD", 0)]
        DILEU4PLEX115 = 1321,
        
        [CvName("DiLeu4plex")]
        [Relationship("is_a", "UNIMOD", 0)]
        DILEU4PLEX = 1322,
        
        [CvName("DiLeu4plex117")]
        [Relationship("is_a", "UNIMOD", 0)]
        DILEU4PLEX117 = 1323,
        
        [CvName("DiLeu4plex118")]
        [Relationship("is_a", "UNIMOD", 0)]
        DILEU4PLEX118 = 1324,
        
        [CvName("NEMsulfur")]
        [Relationship("is_a", "UNIMOD", 0)]
        NEMSULFUR = 1326,
        
        [CvName("SulfurDioxide")]
        [Relationship("is_a", "UNIMOD", 0)]
        SULFURDIOXIDE = 1327,
        
        [CvName("NEMsulfurWater")]
        [Relationship("is_a", "UNIMOD", 0)]
        NEMSULFURWATER = 1328,
        
        [CvName("bisANS-sulfonates")]
        [Relationship("is_a", "UNIMOD", 0)]
        BISANS_SULFONATES = 1330,
        
        [CvName("DNCB_hapten")]
        [Relationship("is_a", "UNIMOD", 0)]
        DNCB_HAPTEN = 1331,
        
        [CvName("Biotin:Thermo-21911")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTIN_THERMO_21911 = 1340,
        
        [CvName("iodoTMT")]
        [Relationship("is_a", "UNIMOD", 0)]
        IODOTMT = 1341,
        
        [CvName("iodoTMT6plex")]
        [Relationship("is_a", "UNIMOD", 0)]
        IODOTMT6PLEX = 1342,
        
        [CvName("Phosphogluconoylation")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHOSPHOGLUCONOYLATION = 1344,
        
        [CvName("PS_Hapten")]
        [Relationship("is_a", "UNIMOD", 0)]
        PS_HAPTEN = 1345,
        
        [CvName("Cy3-maleimide")]
        [Relationship("is_a", "UNIMOD", 0)]
        CY3_MALEIMIDE = 1348,
        
        [CvName("benzylguanidine")]
        [Relationship("is_a", "UNIMOD", 0)]
        BENZYLGUANIDINE = 1349,
        
        [CvName("CarboxymethylDMAP")]
        [Relationship("is_a", "UNIMOD", 0)]
        CARBOXYMETHYLDMAP = 1350,
        
        [CvName("azole")]
        [Relationship("is_a", "UNIMOD", 0)]
        AZOLE = 1355,
        
        [CvName("phosphoRibosyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHOSPHORIBOSYL = 1356,
        
        [CvName("NEM:2H(5)+H2O")]
        [Relationship("is_a", "UNIMOD", 0)]
        NEM_2H_5_H2O = 1358,
        
        [CvName("Crotonyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        CROTONYL = 1363,
        
        [CvName("O-Et-N-diMePhospho")]
        [Relationship("is_a", "UNIMOD", 0)]
        O_ET_N_DIMEPHOSPHO = 1364,
        
        [CvName("N-dimethylphosphate")]
        [Relationship("is_a", "UNIMOD", 0)]
        N_DIMETHYLPHOSPHATE = 1365,
        
        [CvName("dHex(1)Hex(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_1_ = 1367,
        
        /// <summary>
        /// Both parts carry label text: "Methyl:2H(3)+Acetyl:2H(3)" gives METHYL_2H_3_ACETYL_2H_3_.
        /// Its parts METHYL_2H_3_ (298) and ACETYL_2H_3_ (56) sum to 354, which is NITRO.
        /// </summary>
        [CvName("Methyl:2H(3)+Acetyl:2H(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        METHYL_2H_3_ACETYL_2H_3_ = 1368,
        
        [CvName("Label:2H(3)+Oxidation")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_2H_3_OXIDATION = 1370,
        
        [CvName("Trimethyl:2H(9)")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRIMETHYL_2H_9_ = 1371,
        
        /// <summary>
        /// Trace: "Acetyl:13C(2)" gives ACETYL_13C_2_. ACETYL has labelled forms at 56 and here at
        /// 1372, 1316 values apart, and neither is linked to ACETYL in the tree.
        /// </summary>
        [CvName("Acetyl:13C(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        ACETYL_13C_2_ = 1372,
        
        [CvName("dHex(1)Hex(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_2_ = 1375,
        
        [CvName("dHex(1)Hex(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_ = 1376,
        
        [CvName("dHex(1)Hex(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_4_ = 1377,
        
        [CvName("dHex(1)Hex(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_5_ = 1378,
        
        [CvName("dHex(1)Hex(6)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_6_ = 1379,
        
        [CvName("methylsulfonylethyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        METHYLSULFONYLETHYL = 1380,
        
        [CvName("ethylsulfonylethyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        ETHYLSULFONYLETHYL = 1381,
        
        [CvName("phenylsulfonylethyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHENYLSULFONYLETHYL = 1382,
        
        [CvName("PyridoxalPhosphateH2")]
        [Relationship("is_a", "UNIMOD", 0)]
        PYRIDOXALPHOSPHATEH2 = 1383,
        
        /// <summary>
        /// An underscore inside the CvName, "Homocysteic_acid", is kept, and the lowercase "acid"
        /// is uppercased, giving HOMOCYSTEIC_ACID. HYDROXAMIC_ACID next has the same form. Value
        /// 1386 has no member.
        /// </summary>
        [CvName("Homocysteic_acid")]
        [Relationship("is_a", "UNIMOD", 0)]
        HOMOCYSTEIC_ACID = 1384,
        
        [CvName("Hydroxamic_acid")]
        [Relationship("is_a", "UNIMOD", 0)]
        HYDROXAMIC_ACID = 1385,
        
        [CvName("3-phosphoglyceryl")]
        [Relationship("is_a", "UNIMOD", 0)]
        _3_PHOSPHOGLYCERYL = 1387,
        
        [CvName("HN2_mustard")]
        [Relationship("is_a", "UNIMOD", 0)]
        HN2_MUSTARD = 1388,
        
        [CvName("HN3_mustard")]
        [Relationship("is_a", "UNIMOD", 0)]
        HN3_MUSTARD = 1389,
        
        [CvName("Oxidation+NEM")]
        [Relationship("is_a", "UNIMOD", 0)]
        OXIDATION_NEM = 1390,
        
        [CvName("NHS-fluorescein")]
        [Relationship("is_a", "UNIMOD", 0)]
        NHS_FLUORESCEIN = 1391,
        
        [CvName("DiART6plex")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIART6PLEX = 1392,
        
        [CvName("DiART6plex115")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIART6PLEX115 = 1393,
        
        /// <summary>
        /// A slash rewrites like other punctuation: this CvName's "116/119" becomes "116_119" in
        /// the identifier. The identifier reads as two numbers joined by an underscore, while the
        /// CvName keeps the slash. Values 1392 to 1396 form one run of these entries.
        /// </summary>
        [CvName("DiART6plex116/119")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIART6PLEX116_119 = 1394,
        
        [CvName("DiART6plex117")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIART6PLEX117 = 1395,
        
        [CvName("DiART6plex118")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIART6PLEX118 = 1396,
        
        [CvName("Iodoacetanilide")]
        [Relationship("is_a", "UNIMOD", 0)]
        IODOACETANILIDE = 1397,
        
        [CvName("Iodoacetanilide:13C(6)")]
        [Relationship("is_a", "UNIMOD", 0)]
        IODOACETANILIDE_13C_6_ = 1398,
        
        [CvName("Dap-DSP")]
        [Relationship("is_a", "UNIMOD", 0)]
        DAP_DSP = 1399,
        
        [CvName("MurNAc")]
        [Relationship("is_a", "UNIMOD", 0)]
        MURNAC = 1400,
        
        [CvName("Label:2H(7)15N(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_2H_7_15N_4_ = 1402,
        
        [CvName("Label:2H(6)15N(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_2H_6_15N_1_ = 1403,
        
        [CvName("EEEDVIEVYQEQTGG")]
        [Relationship("is_a", "UNIMOD", 0)]
        EEEDVIEVYQEQTGG = 1405,
        
        [CvName("EDEDTIDVFQQQTGG")]
        [Relationship("is_a", "UNIMOD", 0)]
        EDEDTIDVFQQQTGG = 1406,
        
        [CvName("Hex(5)HexNAc(4)NeuAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_5_HEXNAC_4_NEUAC_2_ = 1408,
        
        [CvName("Hex(5)HexNAc(4)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_5_HEXNAC_4_NEUAC_1_ = 1409,
        
        [CvName("dHex(1)Hex(5)HexNAc(4)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_5_HEXNAC_4_NEUAC_1_ = 1410,
        
        [CvName("dHex(1)Hex(5)HexNAc(4)NeuAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_5_HEXNAC_4_NEUAC_2_ = 1411,
        
        /// <summary>
        /// A lowercase one-letter prefix and a hyphen: "s-GlcNAc" gives S_GLCNAC. Value 1412 sits
        /// between the NeuAc compositions at 1408 to 1411 and PHOSPHOHEX_2_ (1413).
        /// </summary>
        [CvName("s-GlcNAc")]
        [Relationship("is_a", "UNIMOD", 0)]
        S_GLCNAC = 1412,
        
        [CvName("PhosphoHex(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHOSPHOHEX_2_ = 1413,
        
        [CvName("Trimethyl:13C(3)2H(9)")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRIMETHYL_13C_3_2H_9_ = 1414,
        
        /// <summary>
        /// Leading digits again: "15N-oxobutanoic" gets the "_" prefix and its "-" becomes "_",
        /// giving _15N_OXOBUTANOIC. Values 1415 to 1418 have no member.
        /// </summary>
        [CvName("15N-oxobutanoic")]
        [Relationship("is_a", "UNIMOD", 0)]
        _15N_OXOBUTANOIC = 1419,
        
        [CvName("spermine")]
        [Relationship("is_a", "UNIMOD", 0)]
        SPERMINE = 1420,
        
        [CvName("spermidine")]
        [Relationship("is_a", "UNIMOD", 0)]
        SPERMIDINE = 1421,
        
        [CvName("Biotin:Thermo-21330")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTIN_THERMO_21330 = 1423,
        
        /// <summary>
        /// Value 1424 has no member. "Pentose" is spelled out here, while the composition entries
        /// from 1426 use the short form "Pent(n)", as in HEX_1_PENT_1_. Identifiers keep each
        /// CvName's spelling, so PENTOSE and the "PENT" segments do not match as strings.
        /// </summary>
        [CvName("Pentose")]
        [Relationship("is_a", "UNIMOD", 0)]
        PENTOSE = 1425,
        
        [CvName("Hex(1)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_PENT_1_ = 1426,
        
        [CvName("Hex(1)HexA(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXA_1_ = 1427,
        
        [CvName("Hex(1)Pent(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_PENT_2_ = 1428,
        
        [CvName("Hex(1)HexNAc(1)Phos(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_1_PHOS_1_ = 1429,
        
        [CvName("Hex(1)HexNAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_1_SULF_1_ = 1430,
        
        [CvName("Hex(1)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_NEUAC_1_ = 1431,
        
        [CvName("Hex(1)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_NEUGC_1_ = 1432,
        
        [CvName("HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEXNAC_3_ = 1433,
        
        [CvName("HexNAc(1)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEXNAC_1_NEUAC_1_ = 1434,
        
        [CvName("HexNAc(1)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEXNAC_1_NEUGC_1_ = 1435,
        
        /// <summary>
        /// Trace: "Hex(1)HexNAc(1)dHex(1)Me(1)" gives HEX_1_HEXNAC_1_DHEX_1_ME_1_. The next entry
        /// differs only by "Me(2)", and the count is the only part of the identifier that changes.
        /// These two members have adjacent values, 1436 and 1437.
        /// </summary>
        [CvName("Hex(1)HexNAc(1)dHex(1)Me(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_1_DHEX_1_ME_1_ = 1436,
        
        [CvName("Hex(1)HexNAc(1)dHex(1)Me(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_1_DHEX_1_ME_2_ = 1437,
        
        [CvName("Hex(2)HexNAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_1_ = 1438,
        
        [CvName("Hex(1)HexA(1)HexNAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXA_1_HEXNAC_1_ = 1439,
        
        [CvName("Hex(2)HexNAc(1)Me(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_1_ME_1_ = 1440,
        
        [CvName("Hex(3)Phos(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_PHOS_1_ = 1441,
        
        [CvName("Hex(1)NeuAc(1)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_NEUAC_1_PENT_1_ = 1442,
        
        [CvName("Hex(2)HexNAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_1_SULF_1_ = 1443,
        
        [CvName("Hex(2)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_NEUAC_1_ = 1444,
        
        [CvName("dHex(2)Hex(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_2_ = 1445,
        
        [CvName("dHex(1)Hex(2)HexA(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_2_HEXA_1_ = 1446,
        
        [CvName("Hex(1)HexNAc(2)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_2_SULF_1_ = 1447,
        
        [CvName("Hex(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_ = 1448,
        
        [CvName("dHex(1)Hex(2)HexNAc(2)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_2_HEXNAC_2_PENT_1_ = 1449,
        
        [CvName("Hex(2)HexNAc(2)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_2_NEUAC_1_ = 1450,
        
        [CvName("Hex(3)HexNAc(2)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_2_PENT_1_ = 1451,
        
        [CvName("Hex(4)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_HEXNAC_2_ = 1452,
        
        [CvName("dHex(1)Hex(4)HexNAc(1)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_4_HEXNAC_1_PENT_1_ = 1453,
        
        [CvName("dHex(1)Hex(3)HexNAc(2)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_2_PENT_1_ = 1454,
        
        [CvName("Hex(3)HexNAc(2)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_2_NEUAC_1_ = 1455,
        
        [CvName("Hex(4)HexNAc(2)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_HEXNAC_2_PENT_1_ = 1456,
        
        [CvName("Hex(3)HexNAc(3)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_3_PENT_1_ = 1457,
        
        [CvName("Hex(5)HexNAc(2)Phos(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_5_HEXNAC_2_PHOS_1_ = 1458,
        
        [CvName("dHex(1)Hex(4)HexNAc(2)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_4_HEXNAC_2_PENT_1_ = 1459,
        
        [CvName("Hex(7)HexNAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_7_HEXNAC_1_ = 1460,
        
        [CvName("Hex(4)HexNAc(2)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_HEXNAC_2_NEUAC_1_ = 1461,
        
        [CvName("dHex(1)Hex(5)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_5_HEXNAC_2_ = 1462,
        
        [CvName("dHex(1)Hex(3)HexNAc(3)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_3_PENT_1_ = 1463,
        
        [CvName("Hex(3)HexNAc(4)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_4_SULF_1_ = 1464,
        
        [CvName("Hex(6)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_6_HEXNAC_2_ = 1465,
        
        [CvName("Hex(4)HexNAc(3)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_HEXNAC_3_PENT_1_ = 1466,
        
        [CvName("dHex(1)Hex(4)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_4_HEXNAC_3_ = 1467,
        
        [CvName("Hex(5)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_5_HEXNAC_3_ = 1468,
        
        [CvName("Hex(3)HexNAc(4)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_4_PENT_1_ = 1469,
        
        [CvName("Hex(6)HexNAc(2)Phos(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_6_HEXNAC_2_PHOS_1_ = 1470,
        
        [CvName("dHex(1)Hex(4)HexNAc(3)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_4_HEXNAC_3_SULF_1_ = 1471,
        
        [CvName("dHex(1)Hex(5)HexNAc(2)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_5_HEXNAC_2_PENT_1_ = 1472,
        
        [CvName("Hex(8)HexNAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_8_HEXNAC_1_ = 1473,
        
        [CvName("dHex(1)Hex(3)HexNAc(3)Pent(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_3_PENT_2_ = 1474,
        
        [CvName("dHex(2)Hex(3)HexNAc(3)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_3_HEXNAC_3_PENT_1_ = 1475,
        
        [CvName("dHex(1)Hex(3)HexNAc(4)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_4_SULF_1_ = 1476,
        
        [CvName("dHex(1)Hex(6)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_6_HEXNAC_2_ = 1477,
        
        [CvName("dHex(1)Hex(4)HexNAc(3)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_4_HEXNAC_3_PENT_1_ = 1478,
        
        [CvName("Hex(4)HexNAc(4)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_HEXNAC_4_SULF_1_ = 1479,
        
        [CvName("Hex(7)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_7_HEXNAC_2_ = 1480,
        
        [CvName("dHex(2)Hex(4)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_4_HEXNAC_3_ = 1481,
        
        [CvName("Hex(5)HexNAc(3)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_5_HEXNAC_3_PENT_1_ = 1482,
        
        [CvName("Hex(4)HexNAc(3)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_HEXNAC_3_NEUGC_1_ = 1483,
        
        [CvName("dHex(1)Hex(5)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_5_HEXNAC_3_ = 1484,
        
        [CvName("dHex(1)Hex(3)HexNAc(4)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_4_PENT_1_ = 1485,
        
        [CvName("Hex(3)HexNAc(5)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_5_SULF_1_ = 1486,
        
        [CvName("Hex(6)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_6_HEXNAC_3_ = 1487,
        
        [CvName("Hex(3)HexNAc(4)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_4_NEUAC_1_ = 1488,
        
        [CvName("Hex(4)HexNAc(4)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_HEXNAC_4_PENT_1_ = 1489,
        
        [CvName("Hex(7)HexNAc(2)Phos(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_7_HEXNAC_2_PHOS_1_ = 1490,
        
        [CvName("Hex(4)HexNAc(4)Me(2)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_HEXNAC_4_ME_2_PENT_1_ = 1491,
        
        [CvName("dHex(1)Hex(3)HexNAc(3)Pent(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_3_PENT_3_ = 1492,
        
        [CvName("dHex(1)Hex(5)HexNAc(3)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_5_HEXNAC_3_SULF_1_ = 1493,
        
        [CvName("dHex(2)Hex(3)HexNAc(3)Pent(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_3_HEXNAC_3_PENT_2_ = 1494,
        
        [CvName("Hex(6)HexNAc(3)Phos(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_6_HEXNAC_3_PHOS_1_ = 1495,
        
        [CvName("Hex(4)HexNAc(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_HEXNAC_5_ = 1496,
        
        [CvName("dHex(3)Hex(3)HexNAc(3)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_3_HEX_3_HEXNAC_3_PENT_1_ = 1497,
        
        [CvName("dHex(2)Hex(4)HexNAc(3)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_4_HEXNAC_3_PENT_1_ = 1498,
        
        [CvName("dHex(1)Hex(4)HexNAc(4)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_4_HEXNAC_4_SULF_1_ = 1499,
        
        [CvName("dHex(1)Hex(7)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_7_HEXNAC_2_ = 1500,
        
        [CvName("dHex(1)Hex(4)HexNAc(3)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_4_HEXNAC_3_NEUAC_1_ = 1501,
        
        [CvName("Hex(7)HexNAc(2)Phos(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_7_HEXNAC_2_PHOS_2_ = 1502,
        
        [CvName("Hex(5)HexNAc(4)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_5_HEXNAC_4_SULF_1_ = 1503,
        
        [CvName("Hex(8)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_8_HEXNAC_2_ = 1504,
        
        [CvName("dHex(1)Hex(3)HexNAc(4)Pent(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_4_PENT_2_ = 1505,
        
        [CvName("dHex(1)Hex(4)HexNAc(3)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_4_HEXNAC_3_NEUGC_1_ = 1506,
        
        [CvName("dHex(2)Hex(3)HexNAc(4)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_3_HEXNAC_4_PENT_1_ = 1507,
        
        [CvName("dHex(1)Hex(3)HexNAc(5)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_5_SULF_1_ = 1508,
        
        [CvName("dHex(1)Hex(6)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_6_HEXNAC_3_ = 1509,
        
        [CvName("dHex(1)Hex(3)HexNAc(4)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_4_NEUAC_1_ = 1510,
        
        [CvName("dHex(3)Hex(3)HexNAc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_3_HEX_3_HEXNAC_4_ = 1511,
        
        [CvName("dHex(1)Hex(4)HexNAc(4)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_4_HEXNAC_4_PENT_1_ = 1512,
        
        [CvName("Hex(4)HexNAc(5)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_HEXNAC_5_SULF_1_ = 1513,
        
        [CvName("Hex(7)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_7_HEXNAC_3_ = 1514,
        
        [CvName("dHex(1)Hex(4)HexNAc(3)NeuAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_4_HEXNAC_3_NEUAC_1_SULF_1_ = 1515,
        
        [CvName("Hex(5)HexNAc(4)Me(2)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_5_HEXNAC_4_ME_2_PENT_1_ = 1516,
        
        [CvName("Hex(3)HexNAc(6)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_6_SULF_1_ = 1517,
        
        [CvName("dHex(1)Hex(6)HexNAc(3)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_6_HEXNAC_3_SULF_1_ = 1518,
        
        [CvName("dHex(1)Hex(4)HexNAc(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_4_HEXNAC_5_ = 1519,
        
        /// <summary>
        /// Trace: "dHex(1)Hex(5)HexA(1)HexNAc(3)Sulf(1)" gives
        /// DHEX_1_HEX_5_HEXA_1_HEXNAC_3_SULF_1_. "HexA" and "HexNAc" both begin with "Hex", so in
        /// identifier form HEX, HEXA and HEXNAC have to be compared as whole segments between
        /// underscores, not as prefixes.
        /// </summary>
        [CvName("dHex(1)Hex(5)HexA(1)HexNAc(3)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_5_HEXA_1_HEXNAC_3_SULF_1_ = 1520,
        
        [CvName("Hex(7)HexNAc(3)Phos(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_7_HEXNAC_3_PHOS_1_ = 1521,
        
        [CvName("Hex(6)HexNAc(4)Me(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_6_HEXNAC_4_ME_3_ = 1522,
        
        [CvName("dHex(2)Hex(4)HexNAc(4)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_4_HEXNAC_4_SULF_1_ = 1523,
        
        [CvName("Hex(4)HexNAc(3)NeuAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_HEXNAC_3_NEUAC_2_ = 1524,
        
        [CvName("dHex(1)Hex(3)HexNAc(4)Pent(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_4_PENT_3_ = 1525,
        
        [CvName("dHex(2)Hex(5)HexNAc(3)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_5_HEXNAC_3_PENT_1_ = 1526,
        
        [CvName("dHex(1)Hex(5)HexNAc(4)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_5_HEXNAC_4_SULF_1_ = 1527,
        
        [CvName("dHex(2)Hex(3)HexNAc(4)Pent(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_3_HEXNAC_4_PENT_2_ = 1528,
        
        [CvName("dHex(1)Hex(5)HexNAc(3)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_5_HEXNAC_3_NEUAC_1_ = 1529,
        
        [CvName("Hex(3)HexNAc(6)Sulf(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_6_SULF_2_ = 1530,
        
        [CvName("Hex(9)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_9_HEXNAC_2_ = 1531,
        
        [CvName("Hex(4)HexNAc(6)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_HEXNAC_6_ = 1532,
        
        [CvName("dHex(3)Hex(3)HexNAc(4)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_3_HEX_3_HEXNAC_4_PENT_1_ = 1533,
        
        [CvName("dHex(1)Hex(5)HexNAc(3)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_5_HEXNAC_3_NEUGC_1_ = 1534,
        
        [CvName("dHex(2)Hex(4)HexNAc(4)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_4_HEXNAC_4_PENT_1_ = 1535,
        
        [CvName("dHex(1)Hex(4)HexNAc(5)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_4_HEXNAC_5_SULF_1_ = 1536,
        
        [CvName("dHex(1)Hex(7)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_7_HEXNAC_3_ = 1537,
        
        [CvName("dHex(1)Hex(5)HexNAc(4)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_5_HEXNAC_4_PENT_1_ = 1538,
        
        [CvName("dHex(1)Hex(5)HexA(1)HexNAc(3)Sulf(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_5_HEXA_1_HEXNAC_3_SULF_2_ = 1539,
        
        [CvName("Hex(3)HexNAc(7)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_7_ = 1540,
        
        [CvName("dHex(2)Hex(5)HexNAc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_5_HEXNAC_4_ = 1541,
        
        [CvName("dHex(2)Hex(4)HexNAc(3)NeuAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_4_HEXNAC_3_NEUAC_1_SULF_1_ = 1542,
        
        [CvName("dHex(1)Hex(5)HexNAc(4)Sulf(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_5_HEXNAC_4_SULF_2_ = 1543,
        
        [CvName("dHex(1)Hex(5)HexNAc(4)Me(2)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_5_HEXNAC_4_ME_2_PENT_1_ = 1544,
        
        [CvName("Hex(5)HexNAc(4)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_5_HEXNAC_4_NEUGC_1_ = 1545,
        
        [CvName("dHex(1)Hex(3)HexNAc(6)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_6_SULF_1_ = 1546,
        
        [CvName("dHex(1)Hex(6)HexNAc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_6_HEXNAC_4_ = 1547,
        
        [CvName("dHex(1)Hex(5)HexNAc(3)NeuAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_5_HEXNAC_3_NEUAC_1_SULF_1_ = 1548,
        
        [CvName("Hex(7)HexNAc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_7_HEXNAC_4_ = 1549,
        
        [CvName("dHex(1)Hex(5)HexNAc(3)NeuGc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_5_HEXNAC_3_NEUGC_1_SULF_1_ = 1550,
        
        [CvName("Hex(4)HexNAc(5)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_HEXNAC_5_NEUAC_1_ = 1551,
        
        [CvName("Hex(6)HexNAc(4)Me(3)Pent(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_6_HEXNAC_4_ME_3_PENT_1_ = 1552,
        
        [CvName("dHex(1)Hex(7)HexNAc(3)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_7_HEXNAC_3_SULF_1_ = 1553,
        
        [CvName("dHex(1)Hex(7)HexNAc(3)Phos(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_7_HEXNAC_3_PHOS_1_ = 1554,
        
        [CvName("dHex(1)Hex(5)HexNAc(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_5_HEXNAC_5_ = 1555,
        
        [CvName("dHex(1)Hex(4)HexNAc(4)NeuAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_4_HEXNAC_4_NEUAC_1_SULF_1_ = 1556,
        
        [CvName("dHex(3)Hex(4)HexNAc(4)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_3_HEX_4_HEXNAC_4_SULF_1_ = 1557,
        
        [CvName("Hex(3)HexNAc(7)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_7_SULF_1_ = 1558,
        
        [CvName("Hex(6)HexNAc(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_6_HEXNAC_5_ = 1559,
        
        [CvName("Hex(5)HexNAc(4)NeuAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_5_HEXNAC_4_NEUAC_1_SULF_1_ = 1560,
        
        [CvName("Hex(3)HexNAc(6)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_6_NEUAC_1_ = 1561,
        
        [CvName("dHex(2)Hex(3)HexNAc(6)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_3_HEXNAC_6_ = 1562,
        
        [CvName("Hex(1)HexNAc(1)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_1_NEUGC_1_ = 1563,
        
        [CvName("dHex(1)Hex(2)HexNAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_2_HEXNAC_1_ = 1564,
        
        [CvName("HexNAc(3)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEXNAC_3_SULF_1_ = 1565,
        
        [CvName("Hex(3)HexNAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_1_ = 1566,
        
        [CvName("Hex(1)HexNAc(1)Kdn(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_1_KDN_1_SULF_1_ = 1567,
        
        [CvName("HexNAc(2)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEXNAC_2_NEUAC_1_ = 1568,
        
        /// <summary>
        /// Value 1569 has no member, between HEXNAC_2_NEUAC_1_ (1568) and this entry. From here to
        /// 1735, each hole is a single value: 1569, 1574, 1576, 1601, 1603, 1605, 1613, 1677, 1704,
        /// 1710, 1731 and 1734.
        /// </summary>
        [CvName("HexNAc(1)Kdn(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEXNAC_1_KDN_2_ = 1570,
        
        [CvName("Hex(3)HexNAc(1)Me(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_1_ME_1_ = 1571,
        
        [CvName("Hex(2)HexA(1)Pent(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXA_1_PENT_1_SULF_1_ = 1572,
        
        [CvName("HexNAc(2)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEXNAC_2_NEUGC_1_ = 1573,
        
        /// <summary>
        /// Values 1574 and 1576 have no member, on either side of this entry. Its base HEX_4_ is
        /// 1448 and HEX_3_PHOS_1_ is 1441, so a phosphate count on a given Hex count does not step
        /// values in any regular way.
        /// </summary>
        [CvName("Hex(4)Phos(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_PHOS_1_ = 1575,
        
        [CvName("Hex(1)HexNAc(1)NeuAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_1_NEUAC_1_SULF_1_ = 1577,
        
        [CvName("Hex(1)HexA(1)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXA_1_HEXNAC_2_ = 1578,
        
        [CvName("dHex(1)Hex(2)HexNAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_2_HEXNAC_1_SULF_1_ = 1579,
        
        [CvName("dHex(1)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEXNAC_3_ = 1580,
        
        [CvName("dHex(1)Hex(1)HexNAc(1)Kdn(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_1_HEXNAC_1_KDN_1_ = 1581,
        
        [CvName("Hex(1)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_3_ = 1582,
        
        [CvName("HexNAc(2)NeuAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEXNAC_2_NEUAC_1_SULF_1_ = 1583,
        
        [CvName("dHex(2)Hex(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_3_ = 1584,
        
        [CvName("Hex(2)HexA(1)HexNAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXA_1_HEXNAC_1_SULF_1_ = 1585,
        
        [CvName("dHex(2)Hex(2)HexA(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_2_HEXA_1_ = 1586,
        
        [CvName("dHex(1)Hex(1)HexNAc(2)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_1_HEXNAC_2_SULF_1_ = 1587,
        
        [CvName("dHex(1)Hex(1)HexNAc(1)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_1_HEXNAC_1_NEUAC_1_ = 1588,
        
        [CvName("Hex(2)HexNAc(2)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_2_SULF_1_ = 1589,
        
        [CvName("Hex(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_5_ = 1590,
        
        [CvName("HexNAc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEXNAC_4_ = 1591,
        
        [CvName("HexNAc(1)NeuGc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEXNAC_1_NEUGC_2_ = 1592,
        
        [CvName("dHex(1)Hex(1)HexNAc(1)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_1_HEXNAC_1_NEUGC_1_ = 1593,
        
        [CvName("dHex(2)Hex(2)HexNAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_2_HEXNAC_1_ = 1594,
        
        [CvName("Hex(2)HexNAc(1)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_1_NEUGC_1_ = 1595,
        
        [CvName("dHex(1)Hex(3)HexNAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_1_ = 1596,
        
        [CvName("dHex(1)Hex(2)HexA(1)HexNAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_2_HEXA_1_HEXNAC_1_ = 1597,
        
        [CvName("Hex(1)HexNAc(3)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_3_SULF_1_ = 1598,
        
        [CvName("Hex(4)HexNAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_HEXNAC_1_ = 1599,
        
        [CvName("Hex(1)HexNAc(2)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_2_NEUAC_1_ = 1600,
        
        /// <summary>
        /// Value 1601 has no member. The NeuAc form of this composition, HEX_1_HEXNAC_2_NEUAC_1_,
        /// is 1600: changing "NeuAc" to "NeuGc" changes one identifier segment, and here the values
        /// differ by 2. That is not a rule, since HEX_1_HEXNAC_1_NEUAC_1_ is 149 while
        /// HEX_1_HEXNAC_1_NEUGC_1_ is 1563.
        /// </summary>
        [CvName("Hex(1)HexNAc(2)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_2_NEUGC_1_ = 1602,
        
        [CvName("Hex(5)Phos(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_5_PHOS_1_ = 1604,
        
        /// <summary>
        /// Value 1605 has no member, and 1603 is empty too, between 1602 and HEX_5_PHOS_1_ (1604).
        /// "Kdn" is uppercased to KDN like any other segment.
        /// </summary>
        [CvName("dHex(2)Hex(1)HexNAc(1)Kdn(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_1_HEXNAC_1_KDN_1_ = 1606,
        
        [CvName("dHex(1)Hex(3)HexNAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_1_SULF_1_ = 1607,
        
        [CvName("dHex(1)Hex(1)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_1_HEXNAC_3_ = 1608,
        
        [CvName("dHex(1)Hex(2)HexA(1)HexNAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_2_HEXA_1_HEXNAC_1_SULF_1_ = 1609,
        
        [CvName("Hex(2)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_3_ = 1610,
        
        [CvName("Hex(1)HexNAc(2)NeuAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_2_NEUAC_1_SULF_1_ = 1611,
        
        [CvName("dHex(2)Hex(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_4_ = 1612,
        
        /// <summary>
        /// Value 1613 has no member, between DHEX_2_HEX_4_ (1612) and this entry. Trace:
        /// "dHex(2)HexNAc(2)Kdn(1)" gives DHEX_2_HEXNAC_2_KDN_1_.
        /// </summary>
        [CvName("dHex(2)HexNAc(2)Kdn(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEXNAC_2_KDN_1_ = 1614,
        
        [CvName("dHex(1)Hex(2)HexNAc(2)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_2_HEXNAC_2_SULF_1_ = 1615,
        
        [CvName("dHex(1)HexNAc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEXNAC_4_ = 1616,
        
        [CvName("Hex(1)HexNAc(1)NeuAc(1)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_1_NEUAC_1_NEUGC_1_ = 1617,
        
        [CvName("dHex(1)Hex(1)HexNAc(2)Kdn(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_1_HEXNAC_2_KDN_1_ = 1618,
        
        [CvName("Hex(1)HexNAc(1)NeuGc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_1_NEUGC_2_ = 1619,
        
        /// <summary>
        /// A two-letter segment such as "Ac(1)" becomes AC_1_ at the end of the identifier.
        /// "Hex(1)HexNAc(1)NeuAc(2)Ac(2)" is 1630 and "Hex(1)HexNAc(1)NeuAc(1)Ac(1)" is 1786, far
        /// from this one. Variants of a composition have to be found by CvName, not by nearby
        /// values.
        /// </summary>
        [CvName("Hex(1)HexNAc(1)NeuAc(2)Ac(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_1_NEUAC_2_AC_1_ = 1620,
        
        [CvName("dHex(2)Hex(2)HexA(1)HexNAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_2_HEXA_1_HEXNAC_1_ = 1621,
        
        [CvName("dHex(1)Hex(1)HexNAc(3)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_1_HEXNAC_3_SULF_1_ = 1622,
        
        [CvName("Hex(2)HexA(1)NeuAc(1)Pent(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXA_1_NEUAC_1_PENT_1_SULF_1_ = 1623,
        
        [CvName("dHex(1)Hex(1)HexNAc(2)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_1_HEXNAC_2_NEUAC_1_ = 1624,
        
        [CvName("dHex(1)Hex(3)HexA(1)HexNAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXA_1_HEXNAC_1_ = 1625,
        
        [CvName("Hex(2)HexNAc(3)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_3_SULF_1_ = 1626,
        
        [CvName("Hex(5)HexNAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_5_HEXNAC_1_ = 1627,
        
        [CvName("HexNAc(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEXNAC_5_ = 1628,
        
        [CvName("dHex(1)Hex(1)HexNAc(2)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_1_HEXNAC_2_NEUGC_1_ = 1629,
        
        [CvName("Hex(1)HexNAc(1)NeuAc(2)Ac(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_1_NEUAC_2_AC_2_ = 1630,
        
        [CvName("Hex(2)HexNAc(2)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_2_NEUGC_1_ = 1631,
        
        [CvName("Hex(5)Phos(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_5_PHOS_3_ = 1632,
        
        [CvName("Hex(6)Phos(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_6_PHOS_1_ = 1633,
        
        [CvName("dHex(1)Hex(2)HexA(1)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_2_HEXA_1_HEXNAC_2_ = 1634,
        
        [CvName("dHex(2)Hex(3)HexNAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_3_HEXNAC_1_SULF_1_ = 1635,
        
        [CvName("Hex(1)HexNAc(3)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_3_NEUAC_1_ = 1636,
        
        [CvName("dHex(2)Hex(1)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_1_HEXNAC_3_ = 1637,
        
        [CvName("Hex(1)HexNAc(3)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_3_NEUGC_1_ = 1638,
        
        [CvName("dHex(1)Hex(1)HexNAc(2)NeuAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_1_HEXNAC_2_NEUAC_1_SULF_1_ = 1639,
        
        [CvName("dHex(1)Hex(3)HexA(1)HexNAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXA_1_HEXNAC_1_SULF_1_ = 1640,
        
        [CvName("dHex(1)Hex(1)HexA(1)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_1_HEXA_1_HEXNAC_3_ = 1641,
        
        [CvName("Hex(2)HexNAc(2)NeuAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_2_NEUAC_1_SULF_1_ = 1642,
        
        [CvName("dHex(2)Hex(2)HexNAc(2)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_2_HEXNAC_2_SULF_1_ = 1643,
        
        [CvName("dHex(2)Hex(1)HexNAc(2)Kdn(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_1_HEXNAC_2_KDN_1_ = 1644,
        
        [CvName("dHex(1)Hex(1)HexNAc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_1_HEXNAC_4_ = 1645,
        
        [CvName("Hex(2)HexNAc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_4_ = 1646,
        
        [CvName("Hex(2)HexNAc(1)NeuGc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_1_NEUGC_2_ = 1647,
        
        [CvName("dHex(2)Hex(4)HexNAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_4_HEXNAC_1_ = 1648,
        
        [CvName("Hex(1)HexNAc(2)NeuAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_2_NEUAC_2_ = 1649,
        
        [CvName("dHex(2)Hex(1)HexNAc(2)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_1_HEXNAC_2_NEUAC_1_ = 1650,
        
        [CvName("dHex(1)Hex(2)HexNAc(3)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_2_HEXNAC_3_SULF_1_ = 1651,
        
        [CvName("dHex(1)HexNAc(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEXNAC_5_ = 1652,
        
        [CvName("dHex(2)Hex(1)HexNAc(2)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_1_HEXNAC_2_NEUGC_1_ = 1653,
        
        [CvName("dHex(3)Hex(2)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_3_HEX_2_HEXNAC_2_ = 1654,
        
        [CvName("Hex(3)HexNAc(3)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_3_SULF_1_ = 1655,
        
        [CvName("dHex(2)Hex(2)HexNAc(2)Sulf(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_2_HEXNAC_2_SULF_2_ = 1656,
        
        [CvName("dHex(1)Hex(2)HexNAc(2)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_2_HEXNAC_2_NEUGC_1_ = 1657,
        
        [CvName("dHex(1)Hex(1)HexNAc(3)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_1_HEXNAC_3_NEUAC_1_ = 1658,
        
        [CvName("Hex(6)Phos(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_6_PHOS_3_ = 1659,
        
        [CvName("dHex(1)Hex(3)HexA(1)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXA_1_HEXNAC_2_ = 1660,
        
        [CvName("dHex(1)Hex(1)HexNAc(3)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_1_HEXNAC_3_NEUGC_1_ = 1661,
        
        [CvName("Hex(1)HexNAc(2)NeuAc(2)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_2_NEUAC_2_SULF_1_ = 1662,
        
        [CvName("dHex(2)Hex(3)HexA(1)HexNAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_3_HEXA_1_HEXNAC_1_SULF_1_ = 1663,
        
        [CvName("Hex(1)HexNAc(1)NeuAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_1_NEUAC_3_ = 1664,
        
        [CvName("Hex(2)HexNAc(3)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_3_NEUGC_1_ = 1665,
        
        [CvName("dHex(1)Hex(2)HexNAc(2)NeuAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_2_HEXNAC_2_NEUAC_1_SULF_1_ = 1666,
        
        [CvName("dHex(3)Hex(1)HexNAc(2)Kdn(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_3_HEX_1_HEXNAC_2_KDN_1_ = 1667,
        
        [CvName("dHex(2)Hex(3)HexNAc(2)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_3_HEXNAC_2_SULF_1_ = 1668,
        
        [CvName("dHex(2)Hex(2)HexNAc(2)Kdn(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_2_HEXNAC_2_KDN_1_ = 1669,
        
        [CvName("dHex(2)Hex(2)HexA(1)HexNAc(2)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_2_HEXA_1_HEXNAC_2_SULF_1_ = 1670,
        
        [CvName("dHex(1)Hex(2)HexNAc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_2_HEXNAC_4_ = 1671,
        
        [CvName("Hex(1)HexNAc(1)NeuGc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_1_NEUGC_3_ = 1672,
        
        [CvName("dHex(1)Hex(1)HexNAc(3)NeuAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_1_HEXNAC_3_NEUAC_1_SULF_1_ = 1673,
        
        [CvName("dHex(1)Hex(3)HexA(1)HexNAc(2)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXA_1_HEXNAC_2_SULF_1_ = 1674,
        
        [CvName("dHex(1)Hex(1)HexNAc(2)NeuAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_1_HEXNAC_2_NEUAC_2_ = 1675,
        
        [CvName("dHex(3)HexNAc(3)Kdn(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_3_HEXNAC_3_KDN_1_ = 1676,
        
        /// <summary>
        /// Value 1677 has no member, between DHEX_3_HEXNAC_3_KDN_1_ (1676) and this entry. The
        /// CvName "Hex(2)HexNAc(3)NeuAc(1)Sulf(1)" keeps the order Hex, HexNAc, NeuAc, Sulf. When
        /// dHex is present it comes first, as at 1679.
        /// </summary>
        [CvName("Hex(2)HexNAc(3)NeuAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_3_NEUAC_1_SULF_1_ = 1678,
        
        [CvName("dHex(2)Hex(2)HexNAc(3)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_2_HEXNAC_3_SULF_1_ = 1679,
        
        [CvName("dHex(2)HexNAc(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEXNAC_5_ = 1680,
        
        [CvName("Hex(2)HexNAc(2)NeuAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_2_NEUAC_2_ = 1681,
        
        [CvName("dHex(2)Hex(2)HexNAc(2)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_2_HEXNAC_2_NEUAC_1_ = 1682,
        
        [CvName("dHex(1)Hex(3)HexNAc(3)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_3_SULF_1_ = 1683,
        
        [CvName("dHex(2)Hex(2)HexNAc(2)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_2_HEXNAC_2_NEUGC_1_ = 1684,
        
        [CvName("Hex(2)HexNAc(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_5_ = 1685,
        
        [CvName("dHex(1)Hex(3)HexNAc(2)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_2_NEUGC_1_ = 1686,
        
        [CvName("Hex(1)HexNAc(3)NeuAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_3_NEUAC_2_ = 1687,
        
        [CvName("dHex(1)Hex(2)HexNAc(3)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_2_HEXNAC_3_NEUAC_1_ = 1688,
        
        [CvName("dHex(3)Hex(2)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_3_HEX_2_HEXNAC_3_ = 1689,
        
        [CvName("Hex(7)Phos(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_7_PHOS_3_ = 1690,
        
        [CvName("dHex(1)Hex(4)HexA(1)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_4_HEXA_1_HEXNAC_2_ = 1691,
        
        [CvName("Hex(3)HexNAc(3)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_3_NEUAC_1_ = 1692,
        
        [CvName("dHex(1)Hex(3)HexA(2)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXA_2_HEXNAC_2_ = 1693,
        
        [CvName("Hex(2)HexNAc(2)NeuAc(2)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_2_NEUAC_2_SULF_1_ = 1694,
        
        [CvName("dHex(2)Hex(2)HexNAc(2)NeuAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_2_HEXNAC_2_NEUAC_1_SULF_1_ = 1695,
        
        [CvName("Hex(3)HexNAc(3)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_3_NEUGC_1_ = 1696,
        
        [CvName("dHex(4)Hex(1)HexNAc(2)Kdn(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_4_HEX_1_HEXNAC_2_KDN_1_ = 1697,
        
        [CvName("dHex(3)Hex(2)HexNAc(2)Kdn(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_3_HEX_2_HEXNAC_2_KDN_1_ = 1698,
        
        [CvName("dHex(3)Hex(2)HexA(1)HexNAc(2)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_3_HEX_2_HEXA_1_HEXNAC_2_SULF_1_ = 1699,
        
        [CvName("Hex(2)HexNAc(4)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_4_NEUAC_1_ = 1700,
        
        [CvName("dHex(2)Hex(2)HexNAc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_2_HEXNAC_4_ = 1701,
        
        [CvName("dHex(2)Hex(3)HexA(1)HexNAc(2)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_3_HEXA_1_HEXNAC_2_SULF_1_ = 1702,
        
        [CvName("dHex(4)HexNAc(3)Kdn(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_4_HEXNAC_3_KDN_1_ = 1703,
        
        /// <summary>
        /// Value 1704 has no member. Trace: "Hex(2)HexNAc(1)NeuGc(3)" gives
        /// HEX_2_HEXNAC_1_NEUGC_3_. The same composition with NeuGc(4) is 1744, so the count does
        /// not map to a fixed value offset.
        /// </summary>
        [CvName("Hex(2)HexNAc(1)NeuGc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_1_NEUGC_3_ = 1705,
        
        [CvName("dHex(4)Hex(1)HexNAc(1)Kdn(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_4_HEX_1_HEXNAC_1_KDN_2_ = 1706,
        
        [CvName("dHex(1)Hex(2)HexNAc(3)NeuAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_2_HEXNAC_3_NEUAC_1_SULF_1_ = 1707,
        
        [CvName("dHex(1)Hex(2)HexNAc(2)NeuAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_2_HEXNAC_2_NEUAC_2_ = 1708,
        
        [CvName("dHex(3)Hex(1)HexNAc(3)Kdn(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_3_HEX_1_HEXNAC_3_KDN_1_ = 1709,
        
        /// <summary>
        /// Value 1710 has no member, between DHEX_3_HEX_1_HEXNAC_3_KDN_1_ (1709) and this entry.
        /// Trace: "Hex(3)HexNAc(3)NeuAc(1)Sulf(1)" gives HEX_3_HEXNAC_3_NEUAC_1_SULF_1_.
        /// </summary>
        [CvName("Hex(3)HexNAc(3)NeuAc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_3_NEUAC_1_SULF_1_ = 1711,
        
        [CvName("Hex(3)HexNAc(2)NeuAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_2_NEUAC_2_ = 1712,
        
        [CvName("Hex(3)HexNAc(3)NeuGc(1)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_3_NEUGC_1_SULF_1_ = 1713,
        
        [CvName("dHex(1)Hex(2)HexNAc(2)NeuGc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_2_HEXNAC_2_NEUGC_2_ = 1714,
        
        [CvName("dHex(2)Hex(3)HexNAc(2)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_3_HEXNAC_2_NEUGC_1_ = 1715,
        
        [CvName("dHex(1)Hex(3)HexA(1)HexNAc(3)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXA_1_HEXNAC_3_SULF_1_ = 1716,
        
        [CvName("Hex(2)HexNAc(3)NeuAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_3_NEUAC_2_ = 1717,
        
        [CvName("dHex(2)Hex(2)HexNAc(3)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_2_HEXNAC_3_NEUAC_1_ = 1718,
        
        [CvName("dHex(4)Hex(2)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_4_HEX_2_HEXNAC_3_ = 1719,
        
        [CvName("Hex(2)HexNAc(3)NeuAc(1)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_3_NEUAC_1_NEUGC_1_ = 1720,
        
        [CvName("dHex(2)Hex(2)HexNAc(3)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_2_HEXNAC_3_NEUGC_1_ = 1721,
        
        [CvName("dHex(3)Hex(3)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_3_HEX_3_HEXNAC_3_ = 1722,
        
        [CvName("Hex(8)Phos(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_8_PHOS_3_ = 1723,
        
        [CvName("dHex(1)Hex(2)HexNAc(2)NeuAc(2)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_2_HEXNAC_2_NEUAC_2_SULF_1_ = 1724,
        
        [CvName("Hex(2)HexNAc(3)NeuGc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_3_NEUGC_2_ = 1725,
        
        [CvName("dHex(4)Hex(2)HexNAc(2)Kdn(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_4_HEX_2_HEXNAC_2_KDN_1_ = 1726,
        
        [CvName("dHex(1)Hex(2)HexNAc(4)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_2_HEXNAC_4_NEUAC_1_ = 1727,
        
        [CvName("dHex(3)Hex(2)HexNAc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_3_HEX_2_HEXNAC_4_ = 1728,
        
        [CvName("Hex(1)HexNAc(1)NeuGc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_1_NEUGC_4_ = 1729,
        
        [CvName("dHex(4)Hex(1)HexNAc(3)Kdn(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_4_HEX_1_HEXNAC_3_KDN_1_ = 1730,
        
        /// <summary>
        /// Value 1731 has no member, and 1734 is empty too, two entries on. Trace:
        /// "Hex(4)HexNAc(4)Sulf(2)" gives HEX_4_HEXNAC_4_SULF_2_. The single-sulfate form
        /// HEX_4_HEXNAC_4_SULF_1_ is 1479.
        /// </summary>
        [CvName("Hex(4)HexNAc(4)Sulf(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_HEXNAC_4_SULF_2_ = 1732,
        
        [CvName("dHex(3)Hex(2)HexNAc(3)Kdn(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_3_HEX_2_HEXNAC_3_KDN_1_ = 1733,
        
        /// <summary>
        /// Value 1734 has no member. From here up to LABEL_13C_2_15N_2_ at 1787, the values run
        /// without a hole.
        /// </summary>
        [CvName("dHex(2)Hex(2)HexNAc(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_2_HEXNAC_5_ = 1735,
        
        [CvName("dHex(2)Hex(3)HexA(1)HexNAc(3)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_3_HEXA_1_HEXNAC_3_SULF_1_ = 1736,
        
        [CvName("dHex(1)Hex(4)HexA(1)HexNAc(3)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_4_HEXA_1_HEXNAC_3_SULF_1_ = 1737,
        
        [CvName("Hex(3)HexNAc(3)NeuAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_3_NEUAC_2_ = 1738,
        
        [CvName("dHex(2)Hex(3)HexNAc(3)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_3_HEXNAC_3_NEUAC_1_ = 1739,
        
        [CvName("dHex(4)Hex(3)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_4_HEX_3_HEXNAC_3_ = 1740,
        
        [CvName("dHex(2)Hex(3)HexNAc(3)NeuGc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_3_HEXNAC_3_NEUGC_1_ = 1741,
        
        [CvName("Hex(9)Phos(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_9_PHOS_3_ = 1742,
        
        [CvName("dHex(2)HexNAc(7)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEXNAC_7_ = 1743,
        
        [CvName("Hex(2)HexNAc(1)NeuGc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_1_NEUGC_4_ = 1744,
        
        [CvName("Hex(3)HexNAc(3)NeuAc(2)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_3_NEUAC_2_SULF_1_ = 1745,
        
        [CvName("dHex(2)Hex(3)HexNAc(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_3_HEXNAC_5_ = 1746,
        
        [CvName("dHex(1)Hex(2)HexNAc(2)NeuGc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_2_HEXNAC_2_NEUGC_3_ = 1747,
        
        [CvName("dHex(2)Hex(4)HexA(1)HexNAc(3)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_4_HEXA_1_HEXNAC_3_SULF_1_ = 1748,
        
        [CvName("Hex(2)HexNAc(3)NeuAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_3_NEUAC_3_ = 1749,
        
        [CvName("dHex(1)Hex(3)HexNAc(3)NeuAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_3_NEUAC_2_ = 1750,
        
        [CvName("dHex(3)Hex(3)HexNAc(3)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_3_HEX_3_HEXNAC_3_NEUAC_1_ = 1751,
        
        [CvName("Hex(2)HexNAc(3)NeuGc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_2_HEXNAC_3_NEUGC_3_ = 1752,
        
        [CvName("Hex(10)Phos(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_10_PHOS_3_ = 1753,
        
        [CvName("dHex(1)Hex(2)HexNAc(4)NeuAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_2_HEXNAC_4_NEUAC_2_ = 1754,
        
        [CvName("Hex(1)HexNAc(1)NeuGc(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_1_NEUGC_5_ = 1755,
        
        [CvName("Hex(4)HexNAc(4)NeuAc(1)Sulf(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_HEXNAC_4_NEUAC_1_SULF_2_ = 1756,
        
        [CvName("Hex(4)HexNAc(4)NeuGc(1)Sulf(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_HEXNAC_4_NEUGC_1_SULF_2_ = 1757,
        
        [CvName("dHex(2)Hex(3)HexNAc(3)NeuAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_3_HEXNAC_3_NEUAC_2_ = 1758,
        
        [CvName("Hex(4)HexNAc(4)NeuAc(1)Sulf(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_HEXNAC_4_NEUAC_1_SULF_3_ = 1759,
        
        /// <summary>
        /// Smaller compositions can be declared after larger ones. This entry (1760) comes long
        /// after compositions such as DHEX_1_HEX_5_HEXNAC_4_NEUAC_2_ (1411), so value order does
        /// not rise with the number of components.
        /// </summary>
        [CvName("dHex(2)Hex(2)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_2_HEXNAC_2_ = 1760,
        
        [CvName("dHex(1)Hex(3)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_2_ = 1761,
        
        [CvName("dHex(1)Hex(2)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_2_HEXNAC_3_ = 1762,
        
        [CvName("Hex(3)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_3_ = 1763,
        
        [CvName("dHex(1)Hex(3)HexNAc(2)Sulf(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_2_SULF_1_ = 1764,
        
        [CvName("dHex(2)Hex(3)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_3_HEXNAC_2_ = 1765,
        
        [CvName("dHex(1)Hex(4)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_4_HEXNAC_2_ = 1766,
        
        [CvName("dHex(2)Hex(2)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_2_HEXNAC_3_ = 1767,
        
        [CvName("dHex(1)Hex(3)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_3_ = 1768,
        
        [CvName("Hex(4)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_HEXNAC_3_ = 1769,
        
        [CvName("dHex(2)Hex(4)HexNAc(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_4_HEXNAC_2_ = 1770,
        
        [CvName("dHex(2)Hex(3)HexNAc(3)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_3_HEXNAC_3_ = 1771,
        
        [CvName("Hex(3)HexNAc(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_5_ = 1772,
        
        [CvName("Hex(4)HexNAc(3)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_HEXNAC_3_NEUAC_1_ = 1773,
        
        [CvName("dHex(2)Hex(3)HexNAc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_3_HEXNAC_4_ = 1774,
        
        [CvName("dHex(1)Hex(3)HexNAc(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_5_ = 1775,
        
        [CvName("Hex(3)HexNAc(6)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_3_HEXNAC_6_ = 1776,
        
        [CvName("Hex(4)HexNAc(4)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_4_HEXNAC_4_NEUAC_1_ = 1777,
        
        [CvName("dHex(2)Hex(4)HexNAc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_4_HEXNAC_4_ = 1778,
        
        [CvName("Hex(6)HexNAc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_6_HEXNAC_4_ = 1779,
        
        [CvName("Hex(5)HexNAc(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_5_HEXNAC_5_ = 1780,
        
        [CvName("dHex(1)Hex(3)HexNAc(6)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_6_ = 1781,
        
        [CvName("dHex(1)Hex(4)HexNAc(4)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_4_HEXNAC_4_NEUAC_1_ = 1782,
        
        [CvName("dHex(3)Hex(4)HexNAc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_3_HEX_4_HEXNAC_4_ = 1783,
        
        [CvName("dHex(1)Hex(3)HexNAc(5)NeuAc(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_3_HEXNAC_5_NEUAC_1_ = 1784,
        
        [CvName("dHex(2)Hex(4)HexNAc(5)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_2_HEX_4_HEXNAC_5_ = 1785,
        
        /// <summary>
        /// Compared with HEX_1_HEXNAC_1_NEUAC_2_AC_1_ at 1620, this identifier differs only in the
        /// NeuAc count segment (_1_ against _2_), yet the two values are 166 apart.
        /// </summary>
        [CvName("Hex(1)HexNAc(1)NeuAc(1)Ac(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        HEX_1_HEXNAC_1_NEUAC_1_AC_1_ = 1786,
        
        /// <summary>
        /// Trace: "Label:13C(2)15N(2)" gives LABEL_13C_2_15N_2_. Value 1788 has no member; the next
        /// member is 1789.
        /// </summary>
        [CvName("Label:13C(2)15N(2)")]
        [Relationship("is_a", "UNIMOD", 0)]
        LABEL_13C_2_15N_2_ = 1787,
        
        /// <summary>
        /// The hyphen before "NH2" becomes "_", giving XLINK_DSS_NH2; the base XLINK_DSS is 1020.
        /// Values 1790 to 1798 have no member.
        /// </summary>
        [CvName("Xlink:DSS-NH2")]
        [Relationship("is_a", "UNIMOD", 0)]
        XLINK_DSS_NH2 = 1789,
        
        [CvName("NQIGG")]
        [Relationship("is_a", "UNIMOD", 0)]
        NQIGG = 1799,
        
        [CvName("Carboxyethylpyrrole")]
        [Relationship("is_a", "UNIMOD", 0)]
        CARBOXYETHYLPYRROLE = 1800,
        
        [CvName("Fluorescein-tyramine")]
        [Relationship("is_a", "UNIMOD", 0)]
        FLUORESCEIN_TYRAMINE = 1801,
        
        /// <summary>
        /// Values 1802 to 1823 have no member, the widest hole near the end of the file.
        /// </summary>
        [CvName("GEE")]
        [Relationship("is_a", "UNIMOD", 0)]
        GEE = 1824,
        
        [CvName("RNPXL")]
        [Relationship("is_a", "UNIMOD", 0)]
        RNPXL = 1825,
        
        /// <summary>
        /// Trace: in "Glu-&gt;pyro-Glu+Methyl", "-&gt;" becomes "_", "-" becomes "_" and "+"
        /// becomes "_", giving GLU_PYRO_GLU_METHYL. Its parts are GLU_PYRO_GLU (27) and METHYL
        /// (34). Their OR, 27 | 34 = 59, is PROPIONYL_13C_3_, another OR that lands on an unrelated
        /// member.
        /// </summary>
        [CvName("Glu->pyro-Glu+Methyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLU_PYRO_GLU_METHYL = 1826,
        
        /// <summary>
        /// Trace: "Glu-&gt;pyro-Glu+Methyl:2H(2)13C(1)" gives GLU_PYRO_GLU_METHYL_2H_2_13C_1_. The
        /// ")" before "13C" becomes one underscore and the final ")" a trailing one. Neither the
        /// value nor any tree link ties this member to METHYL_2H_2_ (284); only the CvName text
        /// does.
        /// </summary>
        [CvName("Glu->pyro-Glu+Methyl:2H(2)13C(1)")]
        [Relationship("is_a", "UNIMOD", 0)]
        GLU_PYRO_GLU_METHYL_2H_2_13C_1_ = 1827,
        
        /// <summary>
        /// The lowercase "methyl" in "LRGG+methyl" still gives LRGG_METHYL, the same segment as the
        /// capitalised "Methyl" elsewhere. The identifiers hide the case difference between
        /// "+methyl" here and "+Methyl" at 1826.
        /// </summary>
        [CvName("LRGG+methyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        LRGG_METHYL = 1828,
        
        [CvName("LRGG+dimethyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        LRGG_DIMETHYL = 1829,
        
        [CvName("Biotin-tyramide")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTIN_TYRAMIDE = 1830,
        
        [CvName("Tris")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRIS = 1831,
        
        [CvName("IASD")]
        [Relationship("is_a", "UNIMOD", 0)]
        IASD = 1832,
        
        [CvName("NP40")]
        [Relationship("is_a", "UNIMOD", 0)]
        NP40 = 1833,
        
        [CvName("Tween20")]
        [Relationship("is_a", "UNIMOD", 0)]
        TWEEN20 = 1834,
        
        [CvName("Tween80")]
        [Relationship("is_a", "UNIMOD", 0)]
        TWEEN80 = 1835,
        
        [CvName("Triton")]
        [Relationship("is_a", "UNIMOD", 0)]
        TRITON = 1836,
        
        [CvName("Brij35")]
        [Relationship("is_a", "UNIMOD", 0)]
        BRIJ35 = 1837,
        
        [CvName("Brij58")]
        [Relationship("is_a", "UNIMOD", 0)]
        BRIJ58 = 1838,
        
        [CvName("betaFNA")]
        [Relationship("is_a", "UNIMOD", 0)]
        BETAFNA = 1839,
        
        [CvName("dHex(1)Hex(7)HexNAc(4)")]
        [Relationship("is_a", "UNIMOD", 0)]
        DHEX_1_HEX_7_HEXNAC_4_ = 1840,
        
        [CvName("Biotin:Thermo-21328")]
        [Relationship("is_a", "UNIMOD", 0)]
        BIOTIN_THERMO_21328 = 1841,
        
        /// <summary>
        /// Value 1842 has no member, and neither does 1844 after this entry. "PhosphoCytidine"
        /// loses its internal capital in the identifier. The related "PhosphoUridine" at 417 and
        /// "Phosphoguanosine" at 413 differ in case in their CvNames but look alike once
        /// uppercased.
        /// </summary>
        [CvName("PhosphoCytidine")]
        [Relationship("is_a", "UNIMOD", 0)]
        PHOSPHOCYTIDINE = 1843,
        
        [CvName("AzidoF")]
        [Relationship("is_a", "UNIMOD", 0)]
        AZIDOF = 1845,
        
        /// <summary>
        /// DIMETHYLAMINOETHYL (1846) has the largest value, so an array indexed by value needs 1847
        /// slots, many of them with no member. The trailing comma after it is legal C#. A member
        /// added after it needs a value not used above: two members with one value compile, but
        /// Enum.GetName and ToString may then return either name. A CvName whose rewrite matches an
        /// existing identifier does not compile.
        /// </summary>
        [CvName("Dimethylaminoethyl")]
        [Relationship("is_a", "UNIMOD", 0)]
        DIMETHYLAMINOETHYL = 1846,
    }
}

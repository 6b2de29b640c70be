/// <summary>
/// Action codes whose values below 0x100 carry their group: each group entry ends in a zero digit
/// and its actions follow it, so masking with 0xF0 yields the group, e.g. Kappen 0x31 &amp; 0xF0 =
/// 0x30, which is Groep_AanplantenKappen. EActionGroups reuses these group values, so the masked
/// code casts directly to an EActionGroups member.
/// </summary>
public enum EActionTypes : int
{
	/// <summary>
	/// GeenActie is 0, so masking it with 0xF0 gives 0, which matches no group value.
	/// </summary>
	GeenActie							= 0x00,
	Groep_GrondBewerken 				= 0x10,
	PlaggenDreggen						= 0x11,
	AfgravenPN							= 0x12,
	Bemesten							= 0x13,
	Uitmijnen							= 0x14,
	Groep_Maaien						= 0x20,
	MaaienZomerNajaarAfvoeren			= 0x21,
	MaaienVoorjaarZomerAfvoeren			= 0x22,
	MaaienZomerAfvoeren					= 0x23,
	MaaienZomer							= 0x24,
	Groep_AanplantenKappen				= 0x30,
	Kappen								= 0x31,
	Aanplanten							= 0x32,
	Branden								= 0x33,
	OpenenKroonlaag						= 0x34,
	Groep_Paden							= 0x40,
	PadenAfsluiten						= 0x41,
	PadenBetreden						= 0x42,
	Groep_Koeien						= 0x80,
	BegrazenKoeienIntJaarRond			= 0x81,		//  onderstaande legenda geldt voor alle begrazers (schapen, koeien etc)
	BegrazenKoeienIntNaBloei			= 0x82,
	BegrazenKoeienExtJaarRond			= 0x83,
	BegrazenKoeienExtNaBloei			= 0x84,
	Groep_Schapen						= 0x90,
	BegrazenSchapenIntJaarRond			= 0x91,
	BegrazenSchapenIntNaBloei			= 0x92,
	BegrazenSchapenExtJaarRond			= 0x93,
	BegrazenSchapenExtNaBloei			= 0x94,
	Groep_Galloways						= 0xA0,
	BegrazenGallowaysIntJaarRond		= 0xA1,
	BegrazenGallowaysIntNaBloei			= 0xA2,
	BegrazenGallowaysExtJaarRond		= 0xA3,
	BegrazenGallowaysExtNaBloei			= 0xA4,
	Groep_Koniks						= 0xB0,
	BegrazenKoniksIntJaarRond			= 0xB1,
	BegrazenKoniksIntNaBloei			= 0xB2,
	BegrazenKoniksExtJaarRond			= 0xB3,
	BegrazenKoniksExtNaBloei			= 0xB4,
	Groep_Sloten						= 0xE0,
	GravenSloot							= 0xE1,
	VerdiepenSloot						= 0xE2,
	DempenSloot							= 0xE3,
	VerontdiepenSloot					= 0xE4,
	StuwPlaatsen						= 0xE5,
	StuwVerwijderen						= 0xE6,
	StuwVerhogen						= 0xE7,
	StuwVerlagen						= 0xE8,
	Groep_Objecten						= 0xF0,
	Object1 							= 0xF1,
	Object2 							= 0xF2,
	Object3 							= 0xF3,
	Object4 							= 0xF4,
	Object5 							= 0xF5,
	Object6 							= 0xF6,
	Object7 							= 0xF7,
	Object8 							= 0xF8,
	/// <summary>
	/// Takes the value 0xF000 from EActionGroups.UNDEFINED, so the undefined group has the same
	/// number in both enums.
	/// </summary>
	Groep_Undefined						= (int)EActionGroups.UNDEFINED,
	
	UNDEFINED							= 0xF001 // extra 1 to not have same numbers as groepen
}

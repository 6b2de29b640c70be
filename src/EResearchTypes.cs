/// <summary>
/// Research codes: 0 means none and 1 to 7 follow it, while 0x20 opens the inventory group whose
/// entries run from 0x21 to 0x2C, the last four for animals; UNDEFINED is 0xFF, above every other
/// code.
/// </summary>
public enum EResearchTypes : int
{
	GeenResearch				= 0,
	BodemSamenstelling		    = 1,	
	VoedselGraad				= 2,
	WaterHuishouding			= 3,	
	
	PeilbuisExtra1				= 4,
	PeilbuisExtra2				= 5,
	PeilbuisExtra3				= 6,
	PeilbuisExtra4				= 7,
	
	Groep_Inventarisatie		= 0x20,
	Inventarisatie1				= 0x21,
	Inventarisatie2				= 0x22,
	Inventarisatie3				= 0x23,
	Inventarisatie4				= 0x24,
	Inventarisatie5				= 0x25,
	Inventarisatie6				= 0x26,
	Inventarisatie7				= 0x27,
	Inventarisatie8				= 0x28,
	
	DierInventarisatie1			= 0x29,	//hert ree
	DierInventarisatie2			= 0x2A,	//koeien schapen
	DierInventarisatie3			= 0x2B,	//galloway hooglander
	DierInventarisatie4			= 0x2C, //koniks paard
	
	UNDEFINED					= 0xFF
}

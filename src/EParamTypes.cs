/// <summary>
/// Parameter codes: the basic ones lie in 0x00 to 0x11 with gaps between them, ten Extra codes run
/// from 0x40 to 0x49, and four Samengesteld codes run from 0x50 to 0x53; UNDEFINED, -1, is below
/// all of them.
/// </summary>
public enum EParamTypes : int
{
	PH							= 0x00,
	VoedselRijkdom	            = 0x01,		
	KwelDruk					= 0x02,
	GrondWaterLaag				= 0x03,
	GrondWaterHoog				= 0x04,	
	WaterStroming				= 0x05,
	AanwezigheidDoodHout		= 0x06,
	HeterogeniteitVegetatie		= 0x08,
	ZuidExposie					= 0x0C,
	Zand 						= 0x0D,
	Klei 						= 0x0E,
	Silt 						= 0x0F,	
	Veen 						= 0x10,		
	Sloot						= 0x11,
	
	Extra1						= 0x40,
	Extra2						= 0x41,
	Extra3						= 0x42,
	Extra4						= 0x43,
	Extra5						= 0x44,
	Extra6						= 0x45,
	Extra7						= 0x46,
	Extra8						= 0x47,
	Extra9						= 0x48,
	Extra10						= 0x49,
	
	Samengesteld1				= 0x50,
	Samengesteld2				= 0x51,
	Samengesteld3				= 0x52,
	Samengesteld4				= 0x53,

	UNDEFINED					= -1
}

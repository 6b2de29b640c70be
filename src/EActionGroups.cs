/// <summary>
/// Each group value is copied from the matching Groep_ code in EActionTypes, so an action code
/// masked with 0xF0 casts straight to its group; UNDEFINED, 0xF000, lies outside that range.
/// </summary>
public enum EActionGroups : int
{
	Groep_GrondBewerken 		= (int)EActionTypes.Groep_GrondBewerken,
	Groep_Maaien				= (int)EActionTypes.Groep_Maaien,
	Groep_AanplantenKappen		= (int)EActionTypes.Groep_AanplantenKappen,
	Groep_Paden					= (int)EActionTypes.Groep_Paden,
	Groep_Koeien				= (int)EActionTypes.Groep_Koeien,
	Groep_Schapen				= (int)EActionTypes.Groep_Schapen,
	Groep_Galloways				= (int)EActionTypes.Groep_Galloways,
	Groep_Koniks				= (int)EActionTypes.Groep_Koniks,
	Groep_Sloten				= (int)EActionTypes.Groep_Sloten,
	Groep_Objecten				= (int)EActionTypes.Groep_Objecten,
	
	UNDEFINED					= 0xF000
}

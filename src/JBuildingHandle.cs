using UnityEngine;

/// <summary>
/// Lets a building be selected in house-edit mode; set by JCellData.AddObjects.
/// </summary>
public class JBuildingHandle : MonoBehaviour
{
	public JCellData cell;
	public JCellData.BuildingData data;
}

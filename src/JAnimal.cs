/*
 * Unity component that carries one JCellData.AnimalData value.
 */
using UnityEngine;

public class JAnimal : MonoBehaviour {

	public JCellData.AnimalData	animalData;
}

/*
 * Holds a succession's name, position and vegetation, starting with an empty array.
 */
using System;

[Serializable]
public class JXSuccession {
    public int index;
    public string name;
    public JXVegetation[] vegetation;

    public JXSuccession() {
        vegetation = new JXVegetation[0];
    }
}

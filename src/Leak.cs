/*
 * A distinct component type that inherits all behaviour from BounceObject unchanged.
 */
using UnityEngine;

public class Leak : BounceObject {}

/*
 * Merges renderer or mesh bounds into one box enclosing them all, by mapping each to its Bounds
 * and folding them with Encapsulate.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class BoundsExtensions
{
    public static Bounds EncapsulatedBounds(this IEnumerable<Renderer> renderers) =>
        renderers.Select(renderer => renderer.bounds).Encapsulation();

    public static Bounds EncapsulatedBounds(this IEnumerable<Mesh> meshes) =>
        meshes.Select(mesh => mesh.bounds).Encapsulation();

    public static Bounds Encapsulation(this IEnumerable<Bounds> bounds) =>
        bounds.Aggregate((encapsulation, next) =>
        {
            encapsulation.Encapsulate(next);
            // Bounds is a struct, so the grown copy must be returned to carry forward.
            return encapsulation;
        });
}

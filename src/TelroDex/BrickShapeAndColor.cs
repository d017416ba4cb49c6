/*
 * Pairs a brick shape configuration with an optional color configuration as a serializable value
 * type. Two pairs are equal when both fields match, and equality, the operators and hashing all
 * use the same two fields, so pairs behave consistently as dictionary or set keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex {
    [Serializable]
    public struct BrickShapeAndColor : IEquatable<BrickShapeAndColor> {
        [SerializeField] public BrickConfiguration brickConfiguration;
        [SerializeField] public BrickColorConfiguration brickColor;

        public bool HasBrickConfiguration => brickConfiguration != null;
        /// <summary>
        /// Reading this with no configuration set fails, so check HasBrickConfiguration first;
        /// ToString reads it too.
        /// </summary>
        public string LegoBrickId => brickConfiguration.LegoId;

        /// <summary>
        /// Shape-only pair: the color stays null, and such a pair equals only other pairs whose
        /// color is also null.
        /// </summary>
        public BrickShapeAndColor(BrickConfiguration brickConfiguration) {
            this.brickConfiguration = brickConfiguration;
            this.brickColor         = null;
        }
        public BrickShapeAndColor(BrickConfiguration brickConfiguration, BrickColorConfiguration brickColor) {
            this.brickConfiguration = brickConfiguration;
            this.brickColor         = brickColor;
        }

        /// <summary>
        /// Explicit implementation, so generic comparers use it, while direct calls reach the
        /// object override.
        /// </summary>
        bool IEquatable<BrickShapeAndColor>.Equals(BrickShapeAndColor other) {
            return brickConfiguration == other.brickConfiguration && brickColor == other.brickColor;
        }
        public static bool operator ==(BrickShapeAndColor a, BrickShapeAndColor b) => a.brickConfiguration == b.brickConfiguration && a.brickColor         == b.brickColor;
        public static bool operator !=(BrickShapeAndColor a, BrickShapeAndColor b) => !(a == b);

        public override bool Equals(object obj) {
            return obj is BrickShapeAndColor shapeAndColor &&  brickConfiguration == shapeAndColor.brickConfiguration && brickColor == shapeAndColor.brickColor;
        }

        public override int GetHashCode() {
            // Unchecked lets the multiply-and-add wrap on overflow rather than throw in a checked
            // build.
            unchecked {
                int hashCode = -949915018;
                hashCode = hashCode * -1521134295 + EqualityComparer<BrickConfiguration>.Default.GetHashCode(brickConfiguration);
                hashCode = hashCode * -1521134295 + EqualityComparer<BrickColorConfiguration>.Default.GetHashCode(brickColor);
                return hashCode;
            }
        }
        public override string ToString() {
            // A missing color prints as "(null)" so the text still shows the shape id.
            string colorString = brickColor != null ? $"{brickColor.ToString()}" : "(null)";
            return LegoBrickId +" "+ colorString;
        }
    }
}

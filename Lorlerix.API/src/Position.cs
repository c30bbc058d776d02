using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using System.Collections;

namespace Lorlerix.API
{
    /// <summary>
    /// Represents a position
    /// </summary>
    public class Position : IPosition
    {
        #region Private Types
        /// <summary>
        /// Contains the UTCTimeFeature
        /// </summary>
        private UTCTimeFeature utcTime;
        /// <summary>
        /// Contains the WGS84GeogFeature
        /// </summary>
        private WGS84GeogFeature wgs84Geog;
        /// <summary>
        /// Contains the GeoidSeprationFeature
        /// </summary>
        private GeoidSeparationFeature geoidSeparation;
        /// <summary>
        /// Contains the VelocityFeature
        /// </summary>
        private VelocityFeature velocity;
        /// <summary>
        /// Contains the ConstellationFeature
        /// </summary>
        private ConstellationFeature constellation;
        /// <summary>
        /// Contains the FixInfoFeature
        /// </summary>
        private FixInfoFeature fixInfo;
        /// <summary>
        /// Contains the collection of features
        /// </summary>
        private PositionFeatures features;
        /// <summary>
        /// The identity of the position
        /// </summary>
        private int ident;
        #endregion

        #region Constructor - Destructor

        /// <summary>
        /// The default construnctor
        /// </summary>
        public Position()
        {
           Init();
        }


        /// <summary>
        /// The Copy construnctor
        /// </summary>
        public Position(IPosition position)
        {
            // Init must run first so the core features exist before Copy writes into them.
            this.Init();
            this.Copy(position);
        }


        #endregion

        #region Interface Implementation


        #region IRegularClass<IPosition> Members

        /// <summary>
        /// Creates a default instance of the feature
        /// </summary>
        /// <returns>The newly constructed feature instance</returns>
        public IPosition CreateDefault()
        {
            return new Position();
        }

        /// <summary>
        /// Creates a copy of the feature
        /// </summary>
        /// <returns>The newly constructed feature instance</returns>
        public IPosition Clone()
        {
            return new Position(this);
        }

        /// <summary>
        /// Creates a copy of the feature
        /// </summary>
        /// <returns>The newly constructed feature instance</returns>
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Copies the given position into this instance
        /// </summary>
        /// <param name="position">The position to copy</param>
        /// <exception cref="IPosition.Exception">
        /// Thrown if the given feature is the incorrect class type
        /// </exception>
        public void Copy(IPosition position)
        {
            // Copies the features through the collection and then the identity; a null position
            // throws here before anything is changed.
            this.features.Copy(position.Features);
            this.Ident = position.Ident;
        }

        /// <summary>
        /// Sets the value of this feature to its default
        /// </summary>
        public void SetToDefault()
        {
            // Resets the feature values only; the identity is kept.
            this.features.SetToDefault();
        }

        #endregion

        /// <summary>
        /// Initalisation of a position - sets up the core
        /// features
        /// </summary>
        private void Init()
        {
            // The core features are created once and kept both in fields and in the collection, so
            // the typed properties and the collection refer to the same objects.
            this.features = new PositionFeatures();
            this.utcTime = new UTCTimeFeature();
            this.features.Add(utcTime);
            this.wgs84Geog = new WGS84GeogFeature();
            this.features.Add(wgs84Geog);
            this.geoidSeparation = new GeoidSeparationFeature();
            this.features.Add(geoidSeparation);
            this.fixInfo = new FixInfoFeature();
            this.features.Add(fixInfo);
            this.velocity = new VelocityFeature();
            this.features.Add(velocity);
            this.constellation = new ConstellationFeature();
            this.features.Add(this.constellation);
            // -1 marks a position that has not yet been given an identity.
            this.ident = -1;
        }

        /// <summary>
        /// The indent number                
        /// </summary>
        public int Ident
        {
            get
            {
                return ident;
            }
            set
            {
                ident = value;
            }
        }

        #region IPosition Members

        /// <summary>
        /// Adds a feature - throws if the typeID of the new feature already exists
        /// in the position. Use UpdateFeature to add or replace an exisiting feature.
        /// </summary>
        /// <param name="newFeature">The feature to add</param>
        /// <exception cref="IPosition.Exception">
        /// Thrown when the new feature does not exist and invalid 
        /// </exception>
        public void AddFeature(IPositionFeature newFeature)
        {
            // A duplicate TypeID is rejected; UpdateFeature adds or replaces instead.
            IPositionFeature oldFeature = this.features.Find(newFeature.TypeID);
            if (oldFeature == null)
            {
                this.features.Add(newFeature);
                return;
            }

            throw new PositionFeature<IPositionFeature>.Exception(oldFeature.TypeID, 
                "Feature with TypeID of " +  oldFeature.TypeID + 
                " has already been added (" + oldFeature.Description + ")");
        }

        /// <summary>
        /// Removes a feature - only standard 
        /// </summary>
        /// <param name="ident"></param>
        public void RemoveFeature(int ident)
        {
            // Core features cannot be removed, because the typed properties rely on them. The UTC
            // time feature is not in this check and can be removed.
            if(IsProtectedID(ident)) return;
            this.features.Remove(ident);
        }

        /// <summary>
        /// Unlike AddFeature, this does not reject an existing TypeID.
        /// </summary>
        public void UpdateFeature(IPositionFeature feature)
        {
            this.features.Update(feature);
        }
 
 

        #region IPosition Core Features

        /// <summary>
        /// Returns true if the given ident refers to a feature contained
        /// in the core position. These features are wgs84Geog, geoidSeparation,
        /// fixInfo, velocity and constellation
        /// </summary>
        /// <param name="ident">Feature type ident</param>
        /// <returns>True if a core feature</returns>
        private bool IsProtectedID(int ident)
        {
            // The comparison uses the TypeID of the held core features, so these ids must stay
            // unique within a position.
            return
                (ident == this.wgs84Geog.TypeID ||
                ident == this.geoidSeparation.TypeID ||
                ident == this.fixInfo.TypeID ||
                ident == this.velocity.TypeID||
                ident == this.constellation.TypeID);
        }
        
        /// <summary>
        /// Gets or Sets the Universal Coordinated UTC time for the position 
        /// </summary>        
        public DateTime UTCTime
        {
	        get {return this.utcTime.Time;}
	        set {this.utcTime.Time = value;}
        }

        /// <summary>Integration point to subscribe to the UTCTimeChanged event</summary>
        public event EventHandler UTCTimeChanged
        {
            // The handler subscribes straight to the feature's own event and stays attached for as
            // long as that feature instance does.
            add { this.utcTime.ValueChanged += value; }
            remove { this.utcTime.ValueChanged -= value; }
        }

        /// <summary>
        /// Gets or Set the WGS84 geographical coordinate for the position
        /// </summary>
        public Geog Geog
        {
	        get {return this.wgs84Geog.Geog;}
	        // The assignment copies the coordinate into the existing Geog through SetGeog.
	        set {this.wgs84Geog.Geog = value;}
        }

        /// <summary>Integration point to subscribe to the GeogChanged event</summary>
        public event EventHandler GeogChanged
        {
            add { this.wgs84Geog.ValueChanged += value; }
            remove { this.wgs84Geog.ValueChanged -= value; }
        }

        /// <summary>
        /// Gets or Sets the Velocity for the position
        /// </summary>
        public IVelocity Velocity
        {
	        get {return this.velocity.Velocity;}
	        set {this.velocity.Velocity = value;}
        }

        /// <summary>Integration point to subscribe to the VelocityChanged event</summary>
        public event EventHandler VelocityChanged
        {
            add { this.velocity.ValueChanged += value; }
            remove { this.velocity.ValueChanged -= value; }
        }

        /// <summary>
        /// Gets or Sets the Fix Information for the position
        /// </summary>
        public FixInfo FixInfo
        {
	        get {return this.fixInfo.Value;}
	        set {this.fixInfo.Value = value;}
        }

        /// <summary>Integration point to subscribe to the FixInfoChanged event</summary>
        public event EventHandler FixInfoChanged
        {
            add { this.fixInfo.ValueChanged += value; }
            remove { this.fixInfo.ValueChanged -= value; }
        }

        /// <summary>
        /// Gets or Sets the Constelation value for the position
        /// </summary>
        public IConstellation Constellation
        {
            get { return this.constellation.Constellation; }
            set { this.constellation.Constellation = value; }
        }

        /// <summary>Integration point to subscribe to the ConstellationChanged event</summary>
        public event EventHandler ConstellationChanged
        {
            add { this.constellation.ValueChanged += value; }
            remove { this.constellation.ValueChanged -= value; }
        }

        /// <summary>Integration point to subscribe to the GeoidSeparationChanged event</summary>
        public event EventHandler GeoidSeparationChanged
        {
            add { this.geoidSeparation.ValueChanged += value; }
            remove { this.geoidSeparation.ValueChanged -= value; }
        }

        /// <summary>
        /// Gets or Sets the Geoid Separation for the position
        /// </summary>
        public GeoidSeparation GeoidSeparation
        {
	        get {return this.geoidSeparation.Value;}
	        set {this.geoidSeparation.Value = value;}
        }

        #endregion

        /// <summary>
        /// Returns a reference to the collection of features of this position        
        /// </summary>
        public IPositionFeatures Features
        {
            get{ return features;}
        }


        /// <summary>
        /// Searches for a feature with the given identity in the current position.
        /// </summary>
        /// <returns>A reference to the feature, null on failure</returns>
        public IPositionFeature Find(int ident)
        {
            return this.features.Find(ident);
        }

        /// <summary>
        /// Searches for a feature with the given identity in the current position
        /// and casts to the given type.
        /// </summary>
        /// <typeparam name="T">The type of object to find</typeparam>
        /// <param name="ident">The identify of the feature</param>
        /// <returns>A reference to the type, null on failure</returns>
        public T Find<T>(int ident) where T: class,IPositionFeature
        {
            // Returns null both when the id is missing and when the feature is of another type.
            return this.Find(ident) as T;
        }

        /// <summary>
        /// Searches for a feature with the given identity in the given position
        /// and casts to the given type.
        /// </summary>
        /// <typeparam name="T">The type of object to find</typeparam>
        /// <param name="ident">The identify of the feature</param>
        /// <param name="position">The position</param>
        /// <returns>A reference to the type, null on failure</returns>
        public static T Find<T> (int ident, IPosition position) 
            where T : class,IPositionFeature
        {
            // A null position gives null instead of throwing.
            if (position == null) return default(T);
            IPositionFeature feature = position.Features.Find(ident);
            return feature as T;
        }

        /// <summary>
        /// Searches for a feature with the given identity in the current position
        /// and returns the named value
        /// </summary>
        /// <typeparam name="T">The type of feature to find</typeparam>
        /// <typeparam name="V">The type of value to return</typeparam>
        /// <param name="ident">The identify of the feature</param>
        /// <returns>The feature value</returns>
        public V FindValue<T, V>(int ident) 
            where T : PositionFeature<V>
            where V : class
        {
            // The value constraint is a reference type so that null can mean "not found".
            T feature = Find<T>(ident);
            if (feature != null) return feature.Value;
            return default(V);
        }

        /// <summary>
        /// Searches for a feature with the given identity in the given position
        /// and returns the named value
        /// </summary>
        /// <typeparam name="T">The type of feature to find</typeparam>
        /// <typeparam name="V">The type of value to return</typeparam>
        /// <param name="ident">The identify of the feature</param>
        /// <returns>The feature value</returns>
        public static V FindValue<T, V>(int ident, IPosition position) 
            where T : PositionFeature<V>
            where V : class
        {
            if (position == null) return default(V);
            T feature = Find<T>(ident, position);
            if (feature != null)
                return feature.Value;
            return default(V);
        }
        #endregion

        #region IEnumerable<IPositionFeature> Members

        public IEnumerator<IPositionFeature> GetEnumerator()
        {
            return this.features.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.features.GetEnumerator();
        }

        #endregion

        #region IFlattenable Members

        /// <summary>Returns the number of bytes required to encode this feature</summary>
        public int BytesRequired
        {
            // The encoded form is the whole feature collection; the identity is not included.
            get { return this.features.BytesRequired; }
        }

        /// <summary>Reads the value of the feature</summary>
        /// <param name="reader">The reader to decode the value from</param>
        /// <returns>False on read error</returns>
        public bool ReadFrom(System.IO.BinaryReader reader)
        {
            return this.features.ReadFrom(reader);
        }

        /// <summary>Writes the current value of the feature</summary>
        /// <param name="writer">The writer to decode the value from</param>
        public void WriteTo(System.IO.BinaryWriter writer)
        {
            this.features.WriteTo(writer);
        }

        /// <summary>
        /// Decodes a bytes object into this object
        /// </summary>
        /// <param name="bytes">Byte obect</param>
        /// <returns>return true if decode worked</returns>
        public bool Decode(IXMETRA.IO.Bytes bytes)
        {
            return features.Decode(bytes);
        }

        /// <summary>
        /// Encodes this object into a byte array.
        /// </summary>
        /// <returns>A byte array containing the encoded feature.</returns>
        public IXMETRA.IO.Bytes Encode()
        {
            return features.Encode();
        }
        #endregion

        #endregion

    }
}

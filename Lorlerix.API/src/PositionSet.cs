/*
 * Keeps an ordered list of positions and can rebuild it sorted by a service rank. RankedPosition
 * pairs a position with the rank that ServiceDirectory reports for its fix's service and
 * constellation. PositionSet also keeps a list of template features, and clones every one into
 * each position it creates. Serialization writes a 16-bit position count followed by each position
 * in order. Reading reuses the existing positions when the count matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;
using IXMETRA.Coord;
using Lorlerix.API;

namespace Lorlerix.API
{
    public struct RankedPosition
    {
        /// <summary>
        /// Used when a position has no fix info or the lookup fails; any directory rank below it
        /// sorts ahead of such positions.
        /// </summary>
        private const int DefaultRank = 999999;
        private IPosition position;
        private int rank;

        public RankedPosition(IPosition _position)
        {
            // A struct constructor must assign every field before it can call an instance method
            // such as SetPosition.
            position = null;
            rank = DefaultRank;
            SetPosition(_position);
        }

        public IPosition Position
        {
            get { return position; }
            set { SetPosition(value); }
        }

        public int Rank { get { return rank; } }

        private void SetPosition(IPosition _position)
        {
            position = _position;
            rank = DefaultRank;
            // Any exception from the lookup is swallowed, including the one a null position
            // raises, so the rank stays at the default.
            try
            {
                IFixInfo fix = _position.FixInfo;
                if (fix != null)
                {
                    IServiceDesc desc = ServiceDirectory.GetDesc(fix.Service, fix.Constellation);
                    if (desc != null)
                    {
                        rank = desc.Rank;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }


    public class PositionSet
        : IPositionSet
    {
        public PositionSet()
        {
            Init();
        }

        public PositionSet(IPositionSet ips)
        {
            Init();

            Copy(ips);
        }

        private void Init()
        {
            positions = new List<IPosition>();
            featuresToAdd = new List<IPositionFeature>();
            ranks = new List<RankedPosition>();
        }

        public void AddPosition()
        {
            Position pos = new Position();
            // Each template feature is cloned, so new positions never share feature objects with
            // the template or with each other.
            foreach (IPositionFeature pf in featuresToAdd)
                pos.AddFeature(pf.Clone());
            positions.Add(pos);
        }

        public void AddPosition(IPosition pos)
        {
            positions.Add(pos);
        }

        public void AddFeature(IPositionFeature pf)
        {
            featuresToAdd.Add(pf);
        }

        /// <summary>
        /// Clears this set first, so the source must be a different set; passing this same set
        /// leaves it empty. Positions are cloned and ordered by ascending rank, and equal ranks
        /// keep their input order. For example, input ranks a=2, b=5, c=2 give a, c, b.
        /// </summary>
        public void RankSort(IPositionSet set)
        {
            positions.Clear();
            ranks.Clear();
            foreach (IPosition pos in set)
                RankInsert(new RankedPosition(pos.Clone()));
            for (int i = 0, iMax = ranks.Count; i < iMax; ++i)
                positions.Add(ranks[i].Position);
        }

        /// <summary>
        /// Inserts after any equal ranks, so the sort is stable. Rank b=5 goes to the end because
        /// it is at least the last rank. c=2 fails both end checks and lands at index 1, between
        /// a=2 and b=5.
        /// </summary>
        private void RankInsert(RankedPosition local)
        {
            int nmr = ranks.Count;
            if (nmr == 0)
            {
                ranks.Add(local);
                return;
            }
            if (local.Rank < ranks[0].Rank)
            {
                ranks.Insert(0, local);
                return;
            }
            if (local.Rank >= ranks[nmr - 1].Rank)
            {
                ranks.Add(local);
                return;
            }
            // Reaching this loop means the rank is at least the first rank and below the last, so
            // some adjacent pair always brackets it.
            for (int i = 0; i < nmr - 1; ++i)
            {
                int rank = ranks[i].Rank, nextRank = ranks[i + 1].Rank;
                if (rank <= local.Rank && local.Rank < nextRank)
                {
                    ranks.Insert(i + 1, local);
                    return;
                }
            }
        }

        public int NmrPosition
        {
            get { return positions.Count; }
        }

        public IPosition this[int index]
        {
            get { return positions[index]; }
        }

        /// <summary>
        /// A linear scan that returns the first position with the given ident, or null when none
        /// matches.
        /// </summary>
        public IPosition Find(int ident)
        {
            foreach (var pos in positions)
                if (pos.Ident == ident)
                    return pos;
            return null;
        }

        public IEnumerator<IPosition> GetEnumerator()
        {
            return positions.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return positions.GetEnumerator();
        }

        public IPositionSet Clone()
        {
            return new PositionSet(this);
        }

        /// <summary>
        /// Copies references, not clones, so a cloned set shares its Position objects with the
        /// source. Each element is cast to Position, so any other IPosition type throws
        /// InvalidCastException. The template features are not copied.
        /// </summary>
        public void Copy(IPositionSet ips)
        {
            positions.Clear();

            foreach (Position pos in ips)
                positions.Add(pos);
        }

        public IPositionSet CreateDefault()
        {
            return new PositionSet();
        }

        /// <summary>
        /// Re-creating all three lists also discards the template features, not just the positions.
        /// </summary>
        public void SetToDefault()
        {
            Init();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }


        public int BytesRequired
        {
            get
            {
                // Two bytes for the position count written by WriteTo.
                int nmrBytes = sizeof(short);
                foreach (Position pos in positions)
                    nmrBytes += pos.BytesRequired;
                return nmrBytes;
            }
        }

        public bool Decode(Bytes bytes)
        {
            Stream stream = new BytesReader(bytes);
            OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);
            return ReadFrom(reader);
        }


        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            bytes.Capacity = this.BytesRequired;

            Stream stream = new BytesWriter(bytes);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);

            WriteTo(writer);

            return bytes;
        }

        public bool ReadFrom(BinaryReader reader)
        {
            int nmrPositions = 0;

            try
            {
                // AssertPositions rebuilds the list from the templates only when the count
                // differs. A matching count reuses the existing positions, so their features must
                // match the stream layout. A negative count leaves the list empty and reading
                // succeeds.
                nmrPositions = reader.ReadInt16();
                AssertPositions(nmrPositions);
                foreach (IPosition pos in positions)
                    if (!pos.ReadFrom(reader))
                        return false;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void AssertPositions(int nPosition)
        {
            if (positions.Count == nPosition)
                return;

            positions.Clear();
            for (int i = 0; i < nPosition; ++i)
            {
                Position pos = new Position();
                foreach (IPositionFeature pf in featuresToAdd)
                    pos.AddFeature(pf.Clone());
                positions.Add(pos);
            }
        }

        public void WriteTo(BinaryWriter writer)
        {
            // The count is written as a 16-bit short, so it only holds counts up to 32767.
            writer.Write((short)positions.Count);
            foreach (IPosition pos in positions)
                pos.WriteTo(writer);
        }

        private List<IPositionFeature> featuresToAdd;
        private List<IPosition> positions;
        private List<RankedPosition> ranks;
    }
}

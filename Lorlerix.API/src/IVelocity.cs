/*
 * Speed over ground and course made good with an IsValid flag; IEquatable lets two velocities be
 * compared.
 */
using System;
using IXMETRA;

namespace Lorlerix.API
{

    public interface IVelocity : IRegularClass<IVelocity>, IEquatable<IVelocity>
    {

        bool IsValid { get; }
        double SpeedOverGround { get; }
        Heading CourseMadeGood { get; }

    }

}

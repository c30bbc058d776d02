using System;

namespace IXMETRA.LinearAlgebra
{
    /// <summary>
    /// Represents a matrix
    /// </summary>
    public interface IMatrix
    {
        /// <summary>
        /// Creates a new matrix object which is identical to this one
        /// </summary>
        /// <returns></returns>
        IMatrix CloneData();

        /// <summary>
        /// Indicates whether the data is constant
        /// </summary>
        bool IsConst { get; }

        /// <summary>
        /// Classifies the matrix
        /// </summary>
        MatrixType Type { get; }
        
        /// <summary>
        /// Indicates whether the matrix is square
        /// </summary>
        bool IsSquare { get; }
        
        /// <summary>
        /// Size of the matrix (number of rows)
        /// </summary>
        int NmrRow { get; }
        
        /// <summary>
        /// Number of columns
        /// </summary>
        int NmrCol { get; }

        /// <summary>
        /// Gets the value at the specified location
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        double GetValue(int row, int col);

        /// <summary>
        /// Sets all values to the same value
        /// </summary>
        void SetAllTo(double value);

        /// <summary>
        /// Sets the value at the specified location
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        IMatrix SetValue(int row, int col, double value);
        /// <summary>
        /// Sets one element of a symmetric matrix. Like SetValue it returns an IMatrix, so calls
        /// can be chained. Only the upper triangle (row &lt;= col) holds unique values, so element
        /// (row, col) and its mirror (col, row) are the same stored value.
        /// </summary>
        IMatrix SetSymValue(int row, int col, double value);
        
        /// <summary>
        /// Returns a new object representing the matrix times -1.
        /// </summary>
        /// <returns></returns>
        IMatrix Minus();

        /// <summary>
        /// Gets a new object representing the transposed matrix. (Rows become columns and vice versa)
        /// </summary>
        /// <returns></returns>
        IMatrix Transpose();

        /// <summary>
        /// Increases this matrix by adding another one
        /// </summary>
        /// <param name="toAdd"></param>
        /// <returns></returns>
        IMatrix IncreaseBy(IMatrix toAdd);

        /// <summary>
        /// Times operaror for matrices.
        /// </summary>
        /// <param name="toTimesBy"></param>
        /// <returns></returns>
        IMatrix Times(IMatrix toTimesBy);
        
        /// <summary>
        /// Gets the inverse of the matrix, a matrix B such that this*B = I (the identity)
        /// </summary>
        /// <returns></returns>
        IMatrix Inverse();

        /// <summary>
        /// Gets transpose of the matrix, but in case of a symmetric one, it matters whether the upper or lower
        /// triangle is used to store the data.
        /// </summary>
        IMatrix SymTrans();

        /// <summary>
        /// Takes another matrix and returns a new IMatrix. The result's shape depends on both
        /// operands, so a caller must not assume it keeps this matrix's type.
        /// </summary>
        IMatrix TransformBy(IMatrix body);
    }
}

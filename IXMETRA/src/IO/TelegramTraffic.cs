/*
 * Callback signature that receives one ParserBlock.
 */
namespace IXMETRA.IO
{

public delegate void ParserBlockHandler(ParserBlock block);
}

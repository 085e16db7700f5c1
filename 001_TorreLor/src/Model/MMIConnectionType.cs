/*
 * Lists the service kinds a connection covers; Empty is 0 and the rest count up from 1.
 */
namespace TorreLor.Model
{
    public enum MMIConnectionType
    {
        Empty = 0,
        Electricity,
        Gas,
        BottledGas,
        Internet,
        PayTV,
        Phone,
        Insurance
    }
}

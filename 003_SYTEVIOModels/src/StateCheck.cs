/*
 * Generic result holder for a model: State starts true and Errors starts as an empty list. Data
 * carries any extra untyped result, and the parameterless constructor leaves Model at its default.
 */
using System.Collections.Generic;
using System.Web;

namespace SYTEVIO.Models
{
    public class StateCheck<T>
    {
        public StateCheck(T model)
        {
            State = true;
            
            Errors = new List<string>();

            Model = model;
        }

        public StateCheck()
        {
            State = true;

            Errors = new List<string>();
        }

        public bool State { get; set; }
        public List<string> Errors { get; set; }
        public object Data { get; set; }

        public T Model { get; set; }
    }
}

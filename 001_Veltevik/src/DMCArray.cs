using System;
using System.IO;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;
using System.Globalization;

namespace Veltevik
{
	/// <summary>
	/// The DMCArray class represents a float array in the controller.  All members 
	/// except the private m_pobjAPI values are serializable.  The private m_pobjAPI 
	/// is set when the class is deserialized using one of the overloaded constructors.
	/// </summary>	
	[Serializable]
	public class DMCArray
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string m_sName;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int m_nFirst;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int m_nLast;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private float[] m_fArr;

		//cannot serialize DMCAPI object - don't deserialize a 
		//DMCAPI into this member when serialized out.
		[NonSerialized]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DMCAPI m_pobjAPI; 

        /// <summary>
        /// The debugger shows the values through this property because the backing fields are
        /// hidden from it.
        /// </summary>
        [DebuggerDisplay("{arVals}")]
        internal float[] arVals {get {return m_fArr;}}

		/// <summary>
		/// Restricts deserialization of DMCArray files to the DMCArray type.
		/// </summary>
		private sealed class DMCArrayBinder : SerializationBinder
		{
			/// <summary>
			/// Binding by full type name only, whatever the assembly name, so any other type in the
			/// file fails deserialization with a SerializationException.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(DMCArray).FullName) return typeof(DMCArray);
				throw new System.Runtime.Serialization.SerializationException("Unexpected type in DMCArray file: " + typeName);
			}
		}

/////////////////////
// Constructors
/////////////////////
		/// <summary>
		/// Constructs a DMCArray that does not contain a handle to a DMCAPI object.
		/// A handle to a DMCAPI object must be explicitly stored in the 
		/// DMCArray::objDMCAPI property before the API methods can be called.
		/// </summary>
		/// <param name="length">Number of elements in the array (first = 0)</param>
		public DMCArray(int length)
		{
			// A length of zero or below becomes one element, so m_nLast is never negative and
			// Length is at least 1.
			if (length<1) length=1;
			m_fArr = new float[length];
			m_nFirst=0;
			m_nLast=length-1;
			m_pobjAPI=null;
			m_sName="";
		}

		/// <summary>
		/// Constructs a DMCArray that does not contain a handle to a DMCAPI object.
		/// A handle to a DMCAPI object must be explicitly stored in the 
		/// DMCArray::objDMCAPI property before the API methods can be called.
		/// </summary>
		/// <param name="name">Name of the DMCArray [def=no name]</param>
		/// <param name="length">Number of elements in the array (first = 0)</param>
		public DMCArray(string name, int length)
		{
			if (length<1) length=1;
			m_fArr = new float[length];
			m_nFirst=0;
			m_nLast=length-1;
			m_pobjAPI=null;
			// Names longer than 8 characters are rejected, while the name is exact here.
			if (name.Length > 8)
			{
				throw new Exception("Attempted to set DMCArray::DMCName > 8 characters.");
			}
			else
			{
				m_sName=name;
			}
		}

		/// <summary>
		/// Constructs the DMCArray from a file with serialized DMCArray or from
		/// a text file with floating point values in the file and returns without 
		/// setting a reference to any DMCAPI object.  A handle to a DMCAPI must be 
		/// explicitly stored in the DMCArray::objDMCAPI property before the 
		/// API methods can be called.
		/// </summary>
		/// <param name="fileName">Filename of a serialized file created by DMCArray::arSaveToFile method</param>
		public DMCArray(string fileName)
		{
			// Open a file stream
			Stream s = new FileStream(fileName, FileMode.Open);
			try
			{
				// From the stream, deserialize into 
				// an temporary DMCArray object.
				DMCArray arTemp;
				// "as" yields null when the root object is not a DMCArray, and the field reads
				// below then throw a NullReferenceException instead of a SerializationException,
				// so the text-file fallback does not run.
				arTemp = (new BinaryFormatter() { Binder = new DMCArrayBinder() }).Deserialize(s) as DMCArray;
				s.Close();
				m_pobjAPI=null;
				m_sName=arTemp.m_sName;
				m_nFirst = arTemp.m_nFirst;
				m_nLast = arTemp.m_nLast;
				// The buffer is sized from the stored array, whatever the stored last index.
				m_fArr = new float[arTemp.m_fArr.Length];
				System.Array.Copy(arTemp.m_fArr, m_fArr, arTemp.m_fArr.Length);
			}
			catch (System.Runtime.Serialization.SerializationException)
			{
				// The file stream is closed before the file is reopened as text, because the
				// FileStream was opened with the default sharing.
				try
				{
					// if the file is not a serialized file 
					// attempt to load it as an array of values
					s.Close();
					DMCArray ar;
                    // A five-element seed array; the text loader grows or shrinks it to the values
                    // read, and the name stays empty.
                    ar = new DMCArray(5);
					ar.arLoadArrayValuesFromTextFile(fileName);
					m_pobjAPI=null;
					m_sName=ar.m_sName;
					m_nFirst=ar.m_nFirst;
					m_nLast=ar.m_nLast;
					m_fArr = new float[m_nLast+1];
					System.Array.Copy(ar.m_fArr,m_fArr, ar.m_fArr.Length);
				}
				catch (System.Runtime.Serialization.SerializationException e)
				{
					throw e;
				}
			}
		}

		/// <summary>
		/// Constructs the DMCArray from a file with serialized DMCArray or from
		/// a text file with floating point values in the file and returns after 
		/// setting a reference to any DMCAPI object.
		/// </summary>
		/// <param name="fileName">Filename of a serialized file created by DMCArray::arSaveToFile method</param>
		/// <param name="parent">DMCxxxx_API object that will be used to call the DMCxxxx_API::arxxxx methods</param>
		public DMCArray(string fileName, DMCAPI parent)
		{
			// The parent is checked before the file is opened, so a null parent never leaves a
			// stream open.
			if (parent == null) throw new Exception("DMCAPI object is undefined (is null).");
			// Open a file stream
			Stream s = new FileStream(fileName, FileMode.Open);

			try
			{
				// From the stream, deserialize into 
				// an temporary DMCArray object.
				DMCArray arTemp;
				arTemp = (new BinaryFormatter() { Binder = new DMCArrayBinder() }).Deserialize(s) as DMCArray;
				s.Close();
				m_pobjAPI=parent;
				m_sName=arTemp.m_sName;
				m_nFirst = arTemp.m_nFirst;
				m_nLast = arTemp.m_nLast;
				m_fArr = new float[arTemp.m_fArr.Length];
				System.Array.Copy(arTemp.m_fArr, m_fArr, arTemp.m_fArr.Length);
			}
			catch (System.Runtime.Serialization.SerializationException)
			{
				try
				{
					// if the file is not a serialized file 
					// attempt to load it as an array of values
					s.Close();
					DMCArray ar;
                    ar = new DMCArray(5);
					ar.arLoadArrayValuesFromTextFile(fileName);
					m_pobjAPI = parent;
					m_sName = ar.m_sName;
					m_nFirst = ar.m_nFirst;
					m_nLast = ar.m_nLast;
					m_fArr = new float[m_nLast+1];

					System.Array.Copy(ar.m_fArr,m_fArr, ar.m_fArr.Length);
				}
				catch (System.Runtime.Serialization.SerializationException e)
				{
					throw e;
				}
			}
		}

		/// <summary>
		/// Constructs a DMCArray with a named array of the specified length
		/// and sets a reference for the class to the DMCAPI_Object.  The DMCAPI_Object 
		/// is needed to call the DMCxxxx_API::arxxxx methods.
		/// </summary>
		/// <param name="name">Name of the DMCArray [def=no name].</param>
		/// <param name="length">Number of elements in the array (first = 0)</param>
		/// <param name="parent">DMCxxxx_API that is used to call the DMCxxxx_API::arxxxx methods.</param>
		public DMCArray(string name, int length, DMCAPI parent)
		{
			if (parent == null) throw new Exception("DMCAPI object is undefined (is null).");
			if (length<1) length=1;
			m_fArr = new float[length];
			m_nFirst=0;
			m_nLast=length-1;
			m_pobjAPI=parent;
			// The array and parent are set before the name check, but the exception still abandons
			// the object.
			if (name.Length > 8) 
			{
				throw new DMCException(DMCErrorCode.DMCError_InvalidArrayParms, m_pobjAPI.Controller, m_pobjAPI.hDmc, "Attempted to set DMCArray::DMCName > 8 characters.");
			}
			else
			{
				m_sName=name;
			}
		}

/////////////////////
// Properties
/////////////////////
		/// <summary>
		/// Name of the DMCArray
		/// </summary>
		public string DMCName 
		{ 
			get 
			{
				return m_sName;
			}

			set
			{
				m_sName = value;
			}
		}

		/// <summary>
		/// Index number of the first array element 
		/// </summary>
		public int DMCFirstElement 
		{ 
			get 
			{
				return m_nFirst;
			}

			set 
			{
				// The index must lie in [0, Length-1]; with an API attached the error carries its
				// controller and handle, otherwise a plain Exception is thrown.
				if (value >= 0 && value < m_fArr.Length)
				{
					m_nFirst=value;
				}
				else
				{
					if (m_pobjAPI != null)
					{
						throw new DMCException(DMCErrorCode.DMCError_InvalidArrayParms, m_pobjAPI.Controller, m_pobjAPI.hDmc, "Trying to set DMCArray::DMCFirstElement < 0 or > Length-1");
					}
					else
					{
						throw new Exception("Trying to set DMCArray::DMCFirstElement < 0 or > Length-1");
					}
				}
			}
		}

		/// <summary>
		/// Index number of the last array element 
		/// </summary>
		public int DMCLastElement 
		{ 
			get 
			{
				return m_nLast;
			}
			set 
			{
				if (value >= 0 && value < m_fArr.Length)
				{
					m_nLast=value;
				}
				else
				{
					if (m_pobjAPI != null)
					{
						throw new DMCException(DMCErrorCode.DMCError_InvalidArrayParms, m_pobjAPI.Controller, m_pobjAPI.hDmc, "Trying to set DMCArray::DMCLastElement < 0 or > Length-1");
					}
					else
					{
						throw new Exception("Trying to set DMCArray::DMCLastElement < 0 or > Length-1");
					}
				}
			}
		}

		/// <summary>
		/// Number of elements in the DMCArray::m_fArr
		/// </summary>
		public int Length
		{
			get 
			{
				return m_fArr.Length;
			}
		}

		/// <summary>
		/// The handle to the DMCxxxx_API::objDMCAPI object.
		/// </summary>
		public DMCAPI objDMCAPI
		{
			get 
			{
				return m_pobjAPI;
			}
			set
			{
				m_pobjAPI = value;
			}
		}

/////////////////////////////////////////////////////////////////////////////
// Methods corresponding to DMCxxxx_API interface

		/// <summary>
		/// This method allocates memory on the motion controller for this DMCArray array 
		/// and if there is not enough memory on the controller to allocate, it throws a 
		/// DMCException with a DMCErrorCode of DMCErrorCode.DMCError_InvalidArrayParms.
		/// </summary>
		/// <returns>Returns this DMCArray so methods may be chained/</returns>
		public DMCArray arControllerAllocate()
		{
			// "MG_DM" asks the controller for its free array memory; the trimmed reply is parsed
			// as a float and truncated, e.g. "1000.0000" gives 1000.
			int nMemAvail = (int)System.Convert.ToSingle(m_pobjAPI.sCmdTrim(@"MG_DM"));
			// Memory is compared against element count, so a 1000-element array needs at least
			// 1000 free.
			if (m_fArr.Length > nMemAvail)
			{
				throw new DMCException(DMCErrorCode.DMCError_InvalidArrayParms,
                    m_pobjAPI.Controller, m_pobjAPI.hDmc, DMCException.BuildParameterInfo(
                    "Not enough memory on the controller.", "DMCArray", "Constructor", 
                    "length", (m_fArr.Length).ToString(), "nMemAvail", nMemAvail.ToString()));
			}

			// For name "POS" and length 100 this sends "DM POS[100]".
			StringBuilder cmd = new StringBuilder("DM ");
			cmd.Append(m_sName);
			cmd.Append("[");
			cmd.Append((m_fArr.Length).ToString());
			cmd.Append("]");
			m_pobjAPI.apiCmdDiscard(cmd.ToString());
			return this;
		}

		/// <summary>
		/// This method is the same as the DMCAPI::apiArDeallocate method.
		/// Deallocate memory on the motion controller for this DMCArray array. 
		/// Memory is deallocated only if this array has been previously allocated on the 
		/// current controller.
		/// </summary>
		/// <returns>Returns this DMCArray so methods may be chained/</returns>
		public DMCArray arControllerDeallocate()
		{
			StringBuilder cmd = new StringBuilder("DA ");
			cmd.Append(m_sName);
			// The bracket suffix "[0]" is sent as is, whatever the array length; e.g. "DA POS[0]".
			cmd.Append("[0]");
			m_pobjAPI.apiCmdDiscard(cmd.ToString());
			return this;
		}
		
		/// <summary>
		/// The method assures that local and controller memory is named, sized, allocated properly 
		/// and uploads the values to storage in the DMCArray object.
		/// This method is the same as the DMCAPI::apiUploadArrayFromController method.
		/// </summary>
		/// <returns>Returns this DMCArray so methods may be chained/</returns>
		public DMCArray arUploadFromController()
		{
			if (m_pobjAPI == null) throw new Exception("DMCAPI object is undefined (is null).");
			m_pobjAPI.apiUploadArrayFromController(this);
			return this;
		}

		/// <summary>
		/// The method assures that local and controller memory is named, sized, allocated properly 
		/// and downloads the values from storage in the DMCArray object.
		/// This method is the same as the DMCAPI::apiDownloadArrayToController method.
		/// </summary>
		/// <returns>Returns this DMCArray so methods may be chained/</returns>
		public DMCArray arDownloadToController()
		{
			if (m_pobjAPI == null) throw new Exception("DMCAPI object is undefined (is null).");
			m_pobjAPI.apiDownloadArrayToController(this);
			return this;
		}

		/////////////////////////////////////////////////////////////////////////////
		// Methods that don't use use DMCxxxx_API methods.
		// They don't require the controller to be open.

		/// <summary>
		/// Reads one value per-line or comma-delim values in the file into this 
		/// DMCArray object's m_fArr member resizing as necessary to hold the number of 
		/// float values read from the file.
		/// </summary>
		/// <param name="fileName">Name of the text file containing line delimited or comma delimited float values.</param>
		/// <returns>Returns this DMCArray so methods may be chained/</returns>
		public DMCArray arLoadArrayValuesFromTextFile(string fileName)
		{
			// The stream is closed on the normal path and on conversion errors, but any other
			// exception thrown outside these catch blocks leaves it open.
			StreamReader streamIn = new StreamReader(fileName, Encoding.ASCII);
			int i=0;
			int nArIdx;
			int nSize;
			float[] newArray;
			string[] arFields;
			string strLine;
			string errString;
			bool bCommaDelim=false;
			while((strLine=streamIn.ReadLine())!=null)
			{
				// if comma delim data
				if(strLine.IndexOf(",")>-1)
				{
					// remove the comma and put the data into the array
					bCommaDelim=true;
					arFields = strLine.Split(",".ToCharArray());
					nSize=i+arFields.Length;
					// The array grows up front to the values read so far plus this line's fields,
					// so the per-field grow branch below is normally not reached.
					if (m_fArr.Length < nSize) 
					{                   
						// if there's not enough array to store the values resize the array
						
						newArray = new float[nSize];
						System.Array.Copy(m_fArr,newArray, i);
						m_nFirst=0;
						m_nLast=nSize-1;
						m_fArr=newArray;
					}
					for (nArIdx=0; nArIdx<arFields.Length; nArIdx++)
					{
						try 
						{
							nSize=m_fArr.Length;
							if (i < nSize)
							{
								// if there a room in the destination array
								// set the destination element
								m_fArr[i]=System.Convert.ToSingle(arFields.GetValue(nArIdx), CultureInfo.InvariantCulture);
							}
							else
							{
								// if there's not enough room - resize it
								int newsize=nSize+1;
								newArray = new float[newsize];
								m_nFirst=0;
								m_nLast=newsize-1;
								System.Array.Copy(m_fArr,newArray, m_fArr.Length);
								// Empty fields in the grow path are stored as 0.0.
								if (arFields.GetValue(nArIdx).ToString()=="") 
								{
									newArray.SetValue(0.0f,m_nLast);
								}
								else
								{
									newArray.SetValue(System.Convert.ToSingle(arFields.GetValue(nArIdx), CultureInfo.InvariantCulture),m_nLast);
								}
								m_fArr = newArray;
							}
							i++;
						}
						catch (Exception arErr)
						{
							streamIn.Close();
							if(arErr.GetType() == typeof(FormatException))
							{
								errString= "The file ";
								errString += fileName;
								errString +=" passed to the method arLoadArrayValuesFromTextFile contained at least one field that could not be converted to a System::Single.";
								// The error report carries the attached API's controller and
								// handle, or 0 for both when no API is attached.
								throw new DMCException(DMCErrorCode.DMCError_File,m_pobjAPI?.Controller ?? 0,m_pobjAPI?.hDmc ?? 0,errString);
							}
							else
							{
								throw arErr;
							}
						}
					}
					continue;
				}
				// move the value on the line into the destination array
				try
				{
					nSize=m_fArr.Length;
					if (i < nSize)
					{
						// if there's room in the destination array put the value into it
						m_fArr[i]=System.Convert.ToSingle(strLine, CultureInfo.InvariantCulture);
					}
					else
					{
						// if there's not enough room - resize it
						int newsize=nSize+1;
						newArray = new float[newsize];
						m_nFirst=0;
						m_nLast=newsize-1;
						System.Array.Copy(m_fArr,newArray, m_fArr.Length);
						newArray.SetValue(System.Convert.ToSingle(strLine, CultureInfo.InvariantCulture),m_nLast);
						m_fArr=newArray;
					}
					i++;
				}
				catch (Exception arErr)
				{
					if(arErr.GetType() == typeof(FormatException))
					{
						streamIn.Close();
						errString= "The file ";
						errString += fileName;
						errString +=" passed to the method arLoadArrayValuesFromTextFile contained at least one field that could not be converted to a System::Single.";
						throw new DMCException(DMCErrorCode.DMCError_File,m_pobjAPI?.Controller ?? 0,m_pobjAPI?.hDmc ?? 0,errString);
					}
					throw arErr;
				}
			} // end while line line=readline != null.
			//after the values are read into the destination array - shrink the array if needed.
			if (m_fArr.Length > i)
			{
				// An empty file gives i = 0, which leaves a zero-length array and m_nLast = -1,
				// outside the range the property setters allow.
				newArray = new float[i];
				System.Array.Copy(m_fArr,newArray, newArray.Length);
				m_nFirst=0;
				m_nLast=i-1;
				m_fArr=newArray;
			}
			streamIn.Close();
			return this;
		}// end arLoadArrayValuesFromTextFile()

		/// <summary>
		/// This method serializes the array for the DMCArray object into a file.
		/// </summary>
		/// <param name="fileName">The name of the file for serialized DMCArray data</param>
		/// <returns>Returns this DMCArray so methods may be chained/</returns>
		public DMCArray arSaveToFile(string fileName)
		{ 
			BinaryFormatter bFormat = new BinaryFormatter(); 
			// FileMode.Create overwrites any existing file; the API reference is not saved because
			// it is marked NonSerialized.
			Stream saveStream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None); 
			bFormat.Serialize(saveStream,this); 
			saveStream.Close(); 
			return this;
		}

		/// <summary>
		/// This method deserializes a file into the array for this DMCArray object 
		/// without calling arDownloadToController().
		/// </summary>
		/// <param name="fileName">The serialized file containing serialized array values from a previous call to DMCArray::arSaveToFile().</param>
		/// <returns>Returns this DMCArray so methods may be chained/</returns>
		public DMCArray arLoadFromFile(string fileName)
		{
			BinaryFormatter binFormatter = new BinaryFormatter(); 
			// The binder limits the stream to DMCArray objects, as in the file constructors.
			binFormatter.Binder = new DMCArrayBinder();
			Stream loadStream = new FileStream(fileName, FileMode.Open); 
			DMCArray loadedDMCArray;
			try
			{
				loadedDMCArray = binFormatter.Deserialize(loadStream) as DMCArray;
			}
			finally
			{
				loadStream.Close();
			}
			m_sName = loadedDMCArray.m_sName;
			m_nFirst = loadedDMCArray.m_nFirst;
			m_nLast = loadedDMCArray.m_nLast;
			float[] loadedArray = loadedDMCArray.m_fArr;
			// The buffer is resized to the loaded array, so none of the old values stay.
			m_fArr = new float[loadedArray.Length];
			System.Array.Copy(loadedArray,m_fArr,loadedArray.Length);
			return this;
		}

		/// <summary>
		/// This method saves the float values in the array for this DMCArray object to a file.
		/// <br>If bCommaDelim == false then each float value will be saved on its own line;</br>
		/// <br>if bCommaDelim == true then a ', ' (comma+space) will be this=DMCArray used to delimit the array values.</br>
		/// 
		/// </summary>
		/// <param name="fileName">The file to save the values to</param>
		/// <param name="bCommaDelim">bool value to indicate if values should be delimited by lines or commas</param>
		/// <returns>Returns this DMCArray so methods may be chained/</returns>
		public DMCArray arSaveArrayValuesToTextFile(string fileName, bool bCommaDelim)
		{
			int n;
			StreamWriter streamOut = new StreamWriter(fileName, false, Encoding.ASCII);
			// Writes every element of the buffer, ignoring the first and last element indexes.
			for (n=0; n < m_fArr.Length; n++) 
			{
				if(bCommaDelim==true)
				{
					// Values are written in the invariant culture, so the decimal separator is
					// always '.' and never splits into extra fields on reload.
					streamOut.Write(m_fArr[n].ToString(CultureInfo.InvariantCulture));
					if (n < m_fArr.Length - 1) streamOut.Write(", ");
				}
				else
				{
					streamOut.WriteLine(m_fArr[n].ToString(CultureInfo.InvariantCulture));
				}
			}
			streamOut.Close();
			return this;
		} // end arSaveArrayValuesToTextFile(fileName,bool)

/////////////////////////////////////////////////////////////////////////////
// Other Public Methods

		/// <summary>
		/// Gets the value at i in the DMCArray::m_fArr and returns it.
		/// </summary>
		/// <param name="i">index position of the array value to appear.</param>
		/// <returns>Returns the value at index i of the DMCArray::m_fArr.</returns>
		public float GetValue(int i)
		{
			// No range check beyond the array's own; a bad index throws IndexOutOfRangeException.
			return m_fArr[i];
		}// end GetValue()

		/// <summary>
		/// Sets the DMCArray::m_fArr at index.
		/// <pre>
		/// m_fArr[index]=newValue;
		/// </pre>
		/// </summary>
		/// <param name="newValue">new value to put into the DMCArray::m_fArr element.</param>
		/// <param name="index">index position in the DMCArray::m_fArr to place the newValue.</param>
		public void SetValue(float newValue, int index)
		{
			m_fArr[index]=newValue;
		}// end SetValue()

		/// <summary>
		/// Clears the DMCArray::m_fArr to zero.
		/// <pre>
		/// Array.Clear(DMCArray::m_fArr,0,DMCArray::m_fArr.Length);
		/// </pre>
		/// </summary>
		public void ZeroArray()
		{
			// Clears values only; the length, the first and last indexes and the name are
			// unchanged.
			System.Array.Clear(m_fArr,0,m_fArr.Length);
		}// end ZeroArray()
	}
}
